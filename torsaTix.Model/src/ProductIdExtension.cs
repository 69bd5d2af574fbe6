using System;
#if XAM_FROM
#else
using Xamarin.Forms;
#endif

namespace torsaTix.Model
{
    public static class ProductIdExtension
    {
        public static bool IsST500(this ProductId id)
        {
            switch (id)
            {
                case ProductId.ST500:
                case ProductId.ST500QUARAREL:
                case ProductId.HW201:
                case ProductId.CT500:
                case ProductId.CT500S:
                case ProductId.ST510:
                case ProductId.HM1500:
                case ProductId.HM1500Ti:
                    return true;
                default:

                    break;
            }
            return IsHM5xx(id);
        }
        public static bool IsST500xx(this ProductId id)
        {
            return id.IsST500() || id == ProductId.EM500 || id == ProductId.HM610 || id == ProductId.HM600 || id == ProductId.ST735
        || id == ProductId.LT737 || id == ProductId.LT739 || id == ProductId.LT737B || id == ProductId.LT739B
                || id == ProductId.ST731 || id == ProductId.ST730 || id == ProductId.ST730B || id.IsSt525X() || id == ProductId.ST565 || id == ProductId.ST565TTA
                || id == ProductId.ST590 || id == ProductId.ST590New || id == ProductId.ST601 || id == ProductId.St600 || id == ProductId.ST604 
                || id == ProductId.HM1500 || id == ProductId.HM1500Ti || id == ProductId.ST1730;
        }

        public static bool IsSt525X(this ProductId id)
        {
            return id == ProductId.ST525 || id == ProductId.ST525SS;
        }

        public static bool IsST590(this ProductId id)
        {
            return id == ProductId.ST590;
        }

        public static bool IsHM1500(this ProductId id)
        {
            return id == ProductId.HM1500;
        }
        public static bool IsHM5xx(this ProductId id)
        {
            return id == ProductId.HM500 || id == ProductId.HM510 || id == ProductId.HM520;
        }
        public static bool IsSt71X(this ProductId id)
        {
            return id == ProductId.ST710 || id == ProductId.ST1710 || id == ProductId.ST711 || id == ProductId.ST712 || id == ProductId.ST720 ||
                                    id == ProductId.ST723 || id == ProductId.ST720;
        }
        public static bool IsRt1xx(this ProductId id)
        {
            return id == ProductId.RT100;
        }
        public static bool IsSt77x(this ProductId id)
        {
            if (id == ProductId.ST772 || id == ProductId.ST774 || id == ProductId.ST772T || id == ProductId.ST772P ||
                id == ProductId.ST772TP || id == ProductId.ST776 || id == ProductId.ST773)
                return true;

            return false;
        }
        public static bool IsppmDO(this ProductId id)
        {
            if (id == ProductId.ST772 || id == ProductId.ST772T || id == ProductId.ST772P ||
                id == ProductId.ST772TP || id == ProductId.ST773)
                return true;

            return false;
        }
        public static bool IsppbDO(this ProductId id)
        {
            if (id == ProductId.ST774 || id == ProductId.ST776)
                return true;
            return false;
        }
        public static bool HasHighPointCalibration(this ProductId id)
        {
            return id == ProductId.ST774 || id == ProductId.ST776;
        }

        public static bool HasAirCalibration(this ProductId id)
        {
            return id == ProductId.ST772 || id == ProductId.ST774 || id == ProductId.ST772T ||
                id == ProductId.ST772P || id == ProductId.ST772TP || id == ProductId.ST773;
        }

        public static bool IsST76x(this ProductId id)
        {
            return id == ProductId.ST764 || id == ProductId.ST765 || id == ProductId.ST765SS || id == ProductId.ST765SSDCL;
        }
        public static bool IsSt588x(this ProductId id)
        {
            return id == ProductId.ST588;
        }
        public static bool IsSt60xT(this ProductId id)
        {
            return id == ProductId.ST600T || id == ProductId.ST601T || id == ProductId.ST604T;
        }
        public static bool IsSt750(this ProductId id)
        {
            return id == ProductId.ST750;
        }
        public static bool IsLT736(this ProductId id)
        {
            return id == ProductId.LT736 || id == ProductId.LT736B;
        }
        public static bool IsProbe(this ProductId id)
        {
            return id.IsST500xx() || id.IsSt71X() || id.IsSt77x() || id.IsSt588x() || id.IsSt60xT() || id.IsLT736() || id.IsST72x()
                || id.IsST76x() || id.IsSt750() || id.IsRt1xx() || id.IsSt540() || (int)id == 53251 || (int)id == 53250 || (int)id == 100_000_010;
        }

        public static bool IsST72x(this ProductId id)
        {
            return id == ProductId.ST725 || id == ProductId.ST726;
        }

        public static bool IsSp505(this ProductId id)
        {
            return id == ProductId.SP505;
        }
        public static bool IsSp600(this ProductId id)
        {
            return id == ProductId.SP600;
        }

        public static bool IsSp200(this ProductId id)
        {
            return id == ProductId.SP200 || id == ProductId.SP201 || id == ProductId.SP202 || id == ProductId.SP203;
        }

        public static bool IsSp210(this ProductId id)
        {
            return id == ProductId.SP210;
        }
        
        public static bool IsSp700X(this ProductId id)
        {
            return id.IsSP700B() || id.IsSP700() || id == ProductId.SP700pHOrpModule;
        }
        public static bool IsSP710PP(this ProductId id)
        {
            return id == ProductId.SP710PP;
        }

        public static bool IsSP710P(this ProductId id)
        {
            return id == ProductId.SP710P;
        }

        
         public static bool IsSP710(this ProductId id)
        {
            return id == ProductId.SP710 || id == ProductId.SP710CA || id == ProductId.SP710US;
        }

        public static bool IsSP710B(this ProductId id)
        {
            return id == ProductId.SP710B || id == ProductId.SP710BUS || id == ProductId.SP710BCA;
        }
        
        public static bool IsSP710X(this ProductId id)
        {
            return IsSP710(id) || IsSP710B(id) || IspHORPModel(id) || IsSP710P(id);
        }

        public static bool IspHORPModel(this ProductId id)
        {
            return id == ProductId.SP700pHOrpModule || id == ProductId.SP710pHOrpModule || id == ProductId.SP710pHOrpModuleUS;
        }

        public static bool IsHM1700(this ProductId id)
        {
            return id == ProductId.HM1700;
        }
        
        public static bool IsSP700(this ProductId id)
        {
            return id == ProductId.SP700 || id == ProductId.SP700PriviTro || id == ProductId.SP700CREST || id == ProductId.SP700DRASANIX || id == ProductId.SP700US || id == ProductId.SP700CT;
        }
        
         public static bool IsSP700B(this ProductId id)
        {
            return id == ProductId.SP700B || id == ProductId.SP700BUS || id == ProductId.SP700BPriviTro;
        }

        public static bool IsSp910(this ProductId id)
        {
            return id == ProductId.SP910 || id == ProductId.SP910B || id == ProductId.SP910CT || id == ProductId.SP910BCT || id == ProductId.SP910DRASANIX  || id == ProductId.SP910CREST || id == ProductId.SP910US;
        }

        public static bool IsSp91X(this ProductId id)
        {
            return id.IsSp910() || id == ProductId.SP910OIL || id == ProductId.SP800 || id == ProductId.SP1900 || id == ProductId.EXEM || id == ProductId.DR1300_FL || id == ProductId.SP308;
        }

        public static bool IsMaBle2(this ProductId id)
        {
            return id == ProductId.MA_BLE_2;
        }

        public static bool IsSp4X(this ProductId id)
        {
            return id == ProductId.SP350 || id == ProductId.SP350P || id == ProductId.SP350N || id == ProductId.SP350Alage || id == ProductId.SP350CT ||
                id == ProductId.SP352 || id == ProductId.SP355 || id == ProductId.SP360 || id == ProductId.SP380 || id == ProductId.SP380P ||
                id == ProductId.SP395 || id == ProductId.SP395T || id == ProductId.SP395N || id == ProductId.EM400 || id == ProductId.EM401 ||
                id == ProductId.SP400 || id == ProductId.SP400CA || id == ProductId.SP710PP;
        }

        public static bool IsSp395(this ProductId id)
        {
            return id == ProductId.SP395 || id == ProductId.SP395T || id == ProductId.SP395N;
        }
        public static bool IsSp360(this ProductId id)
        {
            return id == ProductId.SP360;
        }
        public static bool IsSp380(this ProductId id)
        {
            return id == ProductId.SP380;
        }
        public static bool IsSp380P(this ProductId id)
        {
            return id == ProductId.SP380P;
        }
        public static bool IsSp355(this ProductId id)
        {
            return id == ProductId.SP355;
        }

        public static bool IsSp400(this ProductId id)
        {
            return id == ProductId.SP400 || id == ProductId.SP400CA;
        }
        public static bool IsEM400(this ProductId id)
        {
            return id == ProductId.EM400;
        }
        public static bool IsEM401(this ProductId id)
        {
            return id == ProductId.EM401;
        }
        public static bool IsSp350(this ProductId id)
        {
            return id == ProductId.SP350 || id == ProductId.SP350P || id == ProductId.SP350N || id == ProductId.SP352 || id == ProductId.SP350CT || id == ProductId.SP350Alage;
        }

        public static bool IsSp350CT(this ProductId id)
        {
            return id == ProductId.SP350CT;
        }
        public static bool IsUltraSonicLevelSensor(this ProductId id)
        {
            return id.IsUltraSonicLevelSensor202() || id == ProductId.LS200;
        }

        public static bool IsUltraSonicLevelSensorWithOutDisplay(this ProductId id)
        {
            return id == ProductId.LS200;
        }

        public static bool IsUltraSonicLevelSensor202(this ProductId id)
        {
            return  id == ProductId.LS202 || id == ProductId.LS202_0 || id == ProductId.LS202D;
        }

        public static bool IsLSP100Series(this ProductId id)
        {
            return id == ProductId.LSP100 || id == ProductId.LSP200 || id == ProductId.LSP300;
        }

        public static bool IsLSP101Series(this ProductId id)
        {
            return id == ProductId.LSP101 || id == ProductId.LSP201 || id == ProductId.LSP301;
        }

        public static bool IsSubmersibleLevelSensor(this ProductId id)
        {
            return id.IsLSP100Series() || id.IsLSP101Series();
        }
        public static bool IsLevelSensor(this ProductId id)
        {
           return id.IsUltraSonicLevelSensor()  ||  id.IsSubmersibleLevelSensor();
        }


        public static bool IsBAT100(this ProductId id)
        {
            return id == ProductId.BTA100;
        }

        public static bool IsBTAX00(this ProductId id)
        {
            return id == ProductId.BTAX00;
        }

        public static bool IsBTA400(this ProductId id)
        {
            return id == ProductId.BTA400 || id == ProductId.BTA400C;
        }
        public static bool IsCorrosion(this ProductId id)
        {
            return id == ProductId.CR200 || id == ProductId.CR300 || id == ProductId.CR300_Old || id == ProductId.CR301;
        }

        public static bool IsCloudTrac(this ProductId id)
        {
            return id == ProductId.CloudTrac300;
        }

        public static bool IsAutoSetupEnabled(this ProductId id)
        {
            return false;
        }
        public static bool IsFloatCal(this ProductId id)
        {
            return id == ProductId.ST731 || id == ProductId.ST735 || id == ProductId.St600 || id == ProductId.ST601 || id == ProductId.ST602 || id == ProductId.ST604;
        }

        public static string GetUnit(this ProductId id)
        {
            ProductIdAttribute pid = id.GetAttribute<ProductIdAttribute>();
            if (pid != null)
            {
                return pid.Unit;
            }
            return "";
        }
        public static byte GetDefaultAddress(this ProductId id)
        {

            ProductIdAttribute pid = id.GetAttribute<ProductIdAttribute>();
            if (pid != null)
            {
                return pid.DefaultAddress;
            }

            return 0;
        }

        public static bool AppBootableDatalogReadable(this ProductId id, string version)
        {
            if (IsSp600(id) || IsSp505(id) || IsSp210(id) || IsSp200(id))
            {
                return true;
            }

            if (IsSP700B(id))
            {
                var vn = new VersionNum(version);
                return vn.GreaterOrEqual("v1.4.0r245");
            }

            if (IsSP700(id))
            {
                var vn = new VersionNum(version);
                return vn.GreaterOrEqual("v1.4.0r203");
            }

            if (IsSp91X(id))
            {
                var vn = new VersionNum(version);
                return vn.GreaterOrEqual("v1.0r333");
            }

            if (IsSP710X(id))
            {
                return true;
            }

            if (IsHM1700(id))
            {
                return true;
            }

            if (IsSp350(id))
            {
                return true;
            }

            if (IsSp380(id))
            {
                return true;
            }

            if (IsSp380P(id))
            {
                return true;
            }

            if (IsSp395(id))
            {
                return true;
            }
            if (IsSp400(id))
            {
                return true;
            }
            return false;
        }
       

        public static string GetFirmwareExt(this ProductId id)
        {
               
              if (id.IsST500xx() || id.IsSt71X())
                return ".json";

                if (id.IsLevelSensor())
                {
                    return ".zip";
                }

                return ".bin";
        }

        public static string RegulateReading(this ProductId id, float reading)
        {
            if (id.IsST500())
            {
                if (id.IsHM5xx())
                {
                    string value1 = String.Empty;
                    if (reading < id.GetLowerRange())
                    {
                        value1 = "<" + id.GetLowerRange().ToString();
                    }
                    else if (reading > id.GetUpperRange())
                    {
                        value1 = ">" + id.GetUpperRange().ToString();
                    }
                    else if (reading <= 100)
                    {
                        value1 = reading.ToString("0.00");
                    }
                    else
                    {
                        value1 = reading.ToString("0.0");
                    }
                    return value1;
                }
                else
                {
                    string value = String.Empty;
                    if (reading < 0.0f)
                    {
                        value = "0.00";
                    }
                    else if (reading > 300.0f)
                    {
                        value = ">300.0";
                    }
                    else if (reading <= 100)
                    {

                        value = reading.ToString("0.00");
                    }
                    else
                    {
                        value = reading.ToString("0.0");
                    }
                    return value;
                }
            }
            else if (id.IsLevelSensor() && float.IsNaN(reading))
            {
                return "Initializing";
            }
            else if (id.IsST590())
            {
                string value = String.Empty;
                value = reading.ToString("0.00");
                return value;
            }
            return string.Empty;
        }

        public static string GetFormatString(this ProductId id)
        {
            ProductIdAttribute pid = id.GetAttribute<ProductIdAttribute>();
            if (pid != null)
            {
                return pid.FormatString;
            }
            return "F0";
        }

        public static float GetUpperRange(this ProductId id)
        {
            ProductIdAttribute pid = id.GetAttribute<ProductIdAttribute>();
            if (pid != null)
            {
                return pid.UpperRange;
            }
            return float.MaxValue;
        }

        public static float GetLowerRange(this ProductId id)
        {
            ProductIdAttribute pid = id.GetAttribute<ProductIdAttribute>();
            if (pid != null)
            {
                return pid.LowerRange;
            }
            return 0;
        }

        public static string GetReleaseName(this ProductId id)
        {
            ReleaseNoteAttribute pid = id.GetAttribute<ReleaseNoteAttribute>();

            if (pid != null)
            {
                return pid.Name;
            }
            return String.Empty;
        }

        public static ProductId ToProductId(this String text)
        {
            foreach (ProductId id in Enum.GetValues(typeof(ProductId)))
            {
                if (id.GetFullName() == text) return id;
            }
            return ProductId.UNKNOWN;
        }

        public static ProductId ToProductId(this uint pid)
        {
            foreach (ProductId id in Enum.GetValues(typeof(ProductId)))
            {
                if (((uint)id) == pid) return id;
            }
            return ProductId.UNKNOWN;
        }

        // Which products each group holds is read from how
        // the callers use it (register blocks, pages); GetProductId turns a raw code into an id.
        public static bool IsSt540(this ProductId id)
        {
            return id == ProductId.ST540 || id == ProductId.ST540SS || id == ProductId.ST540_Glass_Product || id == ProductId.ST540_1XX_TAP;
        }
        public static bool IsSt60x(this ProductId id)
        {
            return id == ProductId.St600 || id == ProductId.ST601 || id == ProductId.ST602 || id == ProductId.ST604;
        }
        public static bool IsPh_Orp(this ProductId id)
        {
            return id == ProductId.ST710 || id == ProductId.ST710D || id == ProductId.ST711 || id == ProductId.ST711D ||
                id == ProductId.ST712 || id == ProductId.ST712D || id == ProductId.ST1710;
        }
        public static bool IsRadarLevelSensor(this ProductId id)
        {
            return id == ProductId.LSR801 || id == ProductId.LSR801L;
        }
        public static bool Is500TO588Platform(this ProductId id)
        {
            return id.IsST500xx();
        }
        public static bool HasHighRangeCalibration(this ProductId id)
        {
            return id.IsppmDO();
        }
        public static ProductId GetProductId(uint code)
        {
            return (ProductId)code;
        }
        public static readonly ProductId LT635Tss = ProductId.LT635;
        public static readonly ProductId LT635Turb = ProductId.LT635B;
    }
}
