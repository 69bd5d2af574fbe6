// Replaces NModbus4's Modbus.Extensions.Enron namespace; the code imports it but calls none of its 32-bit register helpers.
namespace Modbus.Extensions.Enron
{
    public static class EnronModbus { }
}
