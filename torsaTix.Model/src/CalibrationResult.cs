/*
 * Turns a device calibration code into a CalResult and a display message, choosing how to read the
 * code by product family.
 */
using torsaTix.Model.Resource;

namespace torsaTix.Model
{
    public class CalibrationResult
    {
        /// <summary>
        /// Without a code, 3 is passed on, so its meaning depends on which family branch below
        /// applies.
        /// </summary>
        public CalibrationResult(ProductId id) : this(id, 3)
        {
        }

        public CalibrationResult(ProductId id, ushort code)
        {
            if (id.IsSt71X())
            {
                CalResult = (CalResult)code;
                Message = CalResult.ToString();
            }
            else if (id.IsST590())
            {
                CalResult = (CalResult)code;
                Message = CalResult.ToString();
            }
            else if (id.IsST500xx())
            {
                var res = (ST500CalibrationResult)code;
                if (res == 0)
                {
                    CalResult = CalResult.Success;
                    Message = res.ToText();
                }
                else
                {
                    CalResult = CalResult.Fail;
                    Message = res.ToText();
                }
            }
            else
            {
                // Any other product is reported as success with the raw number as the message;
                // e.g. code 5 gives "5".
                CalResult = CalResult.Success;
                Message = code.ToString();
            }
        }

        public CalibrationResult(bool success)
        {
            this.CalResult = success ? CalResult.Success : CalResult.Fail;
            // The message comes from the CalResult value's text attribute or resource, not from a
            // device code.
            this.Message = CalResult.ToText();
        }

        public static CalibrationResult Success()
        {
            return new CalibrationResult(true);
        }

        public static CalibrationResult Fail()
        {
            return new CalibrationResult(false);
        }

        public CalResult CalResult { get; set; }

        public string Message { get; set; }
    }
}
