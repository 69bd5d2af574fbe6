// Replaces Splat.Drawing's IBitmap (not served), the image type of IUserDialogs.ShowImage.
using System;

namespace Splat
{
    public interface IBitmap : IDisposable { }
}
