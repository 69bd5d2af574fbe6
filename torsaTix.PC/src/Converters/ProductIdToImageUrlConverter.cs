/*
 * Turns a ProductId from a WPF binding into a relative path to a product picture under
 * ../Resource, so a view can show the image of a device. Convert first tries a few family checks
 * on the id, then a switch over single values. Null, UNKNOWN and any id not listed fall back to
 * the st-500 picture. Converting back is not supported and always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using torsaTix.Model;

namespace torsaTix.PC.Converters
{
    /// <summary>
    /// Keeps no state, so one instance can serve any number of bindings. Convert reads only its
    /// value argument and ignores targetType, parameter and culture.
    /// </summary>
    internal class ProductIdToImageUrlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This one path is returned for null, for UNKNOWN and for every id that neither the
            // checks nor the switch cases match. It is the same file as the first switch group, so
            // those ids look the same as unknown ones.
            var defaultValue = "../Resource/st-500.png";
            // Null must be handled before the cast below, because unboxing null into the ProductId
            // value type throws a NullReferenceException. An empty binding source therefore shows
            // the default picture instead of failing.
            if (value == null) { return defaultValue; }
            var productId = (ProductId)value;

            // These family checks run before the switch, so any id they accept gets their picture
            // even if a switch case below also lists it. Moving a check after the switch, or
            // dropping it, changes the image for every id it covers.
            if (productId.IsSp91X())
                return "../Resource/sp910.png";
            // All ids accepted by any of these checks share the sp700 picture. The || operator
            // stops at the first check that returns true, so the order among them does not affect
            // the result.
            if (productId.IsSp505() || productId.IsSp600() || productId.IsSp210() || productId.IsSp200() || 
                productId.IsSP700() || productId.IsSP700B() || productId.IspHORPModel() || productId.IsSP710X() 
                || productId.IsHM1700())
                return "../Resource/sp700.png";
            
            // The switch is reached only by ids that none of the checks above accepted. Several
            // groups map to the same file, so adding an id means picking an existing group or
            // adding a new case with its own path.
            switch (productId)
            {
                case ProductId.St600:
                case ProductId.ST604:
                case ProductId.EM500:
                case ProductId.ST500:
                case ProductId.CT500:
                case ProductId.CT500S:
                case ProductId.ST565:
                case ProductId.ST525:
                case ProductId.ST500RO:
                case ProductId.ST565TTA:
                case ProductId.ST510:
                case ProductId.ST500ROTi:
                case ProductId.HM500:
                case ProductId.HW201:
                    return "../Resource/st-500.png";
                case ProductId.ST601:
                    return "../Resource/st-601.png";
                case ProductId.ST730SS_T:
                case ProductId.ST730SS:
                case ProductId.ST525SS:
                case ProductId.HM1500Ti:
                    return "../Resource/st525ss.png";
                case ProductId.ST540SS:
                case ProductId.ST525SSHR:
                    return "../Resource/st540.png";
                // HM1500 returns the same st-500 path as the first group, so it shows the same
                // picture as the default.
                case ProductId.HM1500:
                    return "../Resource/st-500.png";
                case ProductId.ST710:
                    return "../Resource/st710.png";
                case ProductId.ST711:
                    return "../Resource/st-711.png";
                case ProductId.ST712:
                    return "../Resource/st712.png";
                case ProductId.ST723:
                    return "../Resource/st-723.png";
                case ProductId.ST725:
                case ProductId.ST724:
                case ProductId.ST728:
                    return "../Resource/st-725.png";
                case ProductId.ST720:
                case ProductId.ST726:
                    return "../Resource/st-720.png";

                // ST750 also returns the st-500 path, the same as the first group and the default.
                case ProductId.ST750:
                    return "../Resource/st-500.png";

                case ProductId.RT100:
                    return "../Resource/rt-100.png";
                case ProductId.RT200:
                    return "../Resource/rt-200.png";
                // The CoolGuage variant shares the RT100 picture, and the SHORTPN variant below
                // shares the RT50 picture.
                case ProductId.RT100_CoolGuage:
                    return "../Resource/rt-100.png";
                case ProductId.RT50:
                    return "../Resource/rt-50.png";
                case ProductId.RT50_SHORTPN:
                    return "../Resource/rt-50.png";
                case ProductId.ST765:
                case ProductId.ST764:
                case ProductId.ST765SSBr:
                case ProductId.ST765SSDCL:
                case ProductId.ST765SS:
                case ProductId.ST765SSO3:
                case ProductId.ST765SSCLO:
                case ProductId.ST765SSSO3:
                    return "../Resource/st765ss.png";
                case ProductId.ST773:
                    return "../Resource/st773.png";
                case ProductId.ST772:
                case ProductId.ST774:
                case ProductId.ST776:
                case ProductId.ST772T:
                case ProductId.ST772P:
                case ProductId.ST772TP:
                    return "../Resource/st-772.png";

                // All six LT736, LT737 and LT739 cases, plain and B, return the one st-736 path.
                case ProductId.LT736:
                    return "../Resource/st-736.png";
                case ProductId.LT736B:
                    return "../Resource/st-736.png";
                case ProductId.LT737:
                    return "../Resource/st-736.png";
                case ProductId.LT737B:
                    return "../Resource/st-736.png";
                case ProductId.LT739:
                    return "../Resource/st-736.png";
                case ProductId.LT739B:
                    return "../Resource/st-736.png";

                case ProductId.MA_WB:
                    return "../Resource/pp1.png";
                case ProductId.MA_BLE_2:
                    return "../Resource/pp2.png";
                case ProductId.MA_485DB:
                    return "../Resource/ma-485db.png";
                case ProductId.PPP4:
                    return "../Resource/pp4.png";

                case ProductId.SP350:
                case ProductId.SP400CA:
                case ProductId.SP360:
                case ProductId.SP380:
                case ProductId.SP395:
                case ProductId.SP400:
                case ProductId.SP350CT:
                case ProductId.SP350Alage:
                case ProductId.SP395T:
                case ProductId.SP352:
                case ProductId.SP355:
                case ProductId.SP395N:
                case ProductId.SP350P:
                case ProductId.SP380P:
                case ProductId.SP380PP:
                case ProductId.SP710PP:
                case ProductId.EM400:
                case ProductId.EM401:
                case ProductId.SP350RO:
                case ProductId.HW400:
                    return "../Resource/sp350.png";

                // level.png is also returned by the BTA group further down, so these level ids and
                // the BTA ids show the same image.
                case ProductId.LS202_0:
                case ProductId.LS202:
                case ProductId.LS202D:
                case ProductId.LS200:
                    return "../Resource/level.png";

                case ProductId.LSP100:
                case ProductId.LSP200:
                case ProductId.LSP300:
                    return "../Resource/lsp100.png";

                case ProductId.LSP101:
                    return "../Resource/lsp101.png";

                case ProductId.LSP201:
                    return "../Resource/lsp201.png";

                case ProductId.LSP301:
                    return "../Resource/lsp301.png";

                case ProductId.LSR801:
                    return "../Resource/lsr801.png";

                case ProductId.LSR801L:
                    return "../Resource/lsr801l.png";

                case ProductId.BTA100:
                case ProductId.BTA400:
                case ProductId.BTA400C:
                case ProductId.BTAX00:
                    return "../Resource/level.png";

                case ProductId.CloudTrac300:
                    return "../Resource/cloudtrac300.png";

                case ProductId.CR200:
                    return "../Resource/cr200.png";

                case ProductId.CR300:
                case ProductId.CR300_Old:
                    return "../Resource/cr300.png";

                case ProductId.CR301:
                    return "../Resource/cr310.png";

                case ProductId.LT632:
                case ProductId.LT635:
                    return "../Resource/lt635.png";

                // UNKNOWN is listed on purpose but needs no path of its own: it falls into default
                // and gets the st-500 path.
                case ProductId.UNKNOWN:
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// Always throws NotImplementedException, so a binding that passes a value back from the
        /// target through this converter fails.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
