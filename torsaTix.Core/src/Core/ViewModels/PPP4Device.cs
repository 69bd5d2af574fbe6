/*
 * Holds the state of one scan slot and derives display text from it: online flag, product id and
 * Modbus address. A product id of -1 marks an empty slot. IsVaildProduct is false only for that
 * id, and DevicesName stays empty unless the slot is online and the id is neither 0 nor -1.
 * Setters raise no change notifications, so a view model must copy these values into its own bound
 * properties.
 */
using torsaTix.Core.Resources;
using torsaTix.Model;

namespace torsaTix.Core.ViewModels
{
     public class PPP4Device
    {

        bool isOnline = false;
        public bool IsOnline
        {
            get { return isOnline; }
            set
            {
                isOnline = value;
            }
        }

        ProductId pid;
        public ProductId Pid
        {
            get { return pid; }
            set
            {
                pid = value;
            }
        }

        byte addr;
        public byte Addr
        {
            get { return addr; }
            set
            {
                addr = value;
            }
        }

        public string AddrString
        {
            // Built even for offline slots; for example address 5 gives the address label followed
            // by ":5".
            get { return Resources.Resources.G_ModbusAddress+":"+addr.ToString(); }
        }

        public bool IsVaildProduct
        {
            get
            {
                if ((int)pid != -1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public string DevicesName
        {
            get
            {
                string str = "";
                if (isOnline && pid != (ProductId)0 && pid != unchecked((ProductId)(-1)))
                {
                    str = Resources.Resources.G_DeviceName + ":" + ((ProductId)pid).ToText();
                }
                return str;
            }
        }

        public bool IsConnected = false;

        public PPP4Device(bool isOnline, ProductId pid, byte addr)
        {
            this.isOnline = isOnline;
            this.pid = pid;
            this.addr = addr;
        }

    }
}
