// Stand-in for the EasyModbus library, which no registry here serves: the client members that
// src/Program.cs calls, handed on to Debian's libmodbus5.
using System;
using System.Runtime.InteropServices;

namespace EasyModbus {
    /// <summary>
    /// Unlike EasyModbus, whose failures come as its own exception types or as socket errors, this
    /// stub throws a plain Exception.
    /// </summary>
    public class ModbusClient {
        const string Lib = "libmodbus.so.5";
        [DllImport(Lib)] static extern IntPtr modbus_new_tcp(string ip, int port);
        [DllImport(Lib)] static extern int modbus_connect(IntPtr ctx);
        [DllImport(Lib)] static extern int modbus_read_registers(IntPtr ctx, int addr, int nb, ushort[] dest);
        [DllImport(Lib)] static extern int modbus_write_registers(IntPtr ctx, int addr, int nb, ushort[] data);
        [DllImport(Lib)] static extern void modbus_close(IntPtr ctx);
        [DllImport(Lib)] static extern void modbus_free(IntPtr ctx);

        private IntPtr ctx;

        public ModbusClient(string ipAddress, int port) {
            ctx = modbus_new_tcp(ipAddress, port);
        }

        // libmodbus answers -1 on failure.
        private static void Check(int result) {
            if(result == -1) {
                throw new Exception("Modbus request failed.");
            }
        }

        public void Connect() {
            Check(modbus_connect(ctx));
        }

        public int[] ReadHoldingRegisters(int startingAddress, int quantity) {
            ushort[] registers = new ushort[quantity];
            Check(modbus_read_registers(ctx, startingAddress, quantity, registers));
            return Array.ConvertAll(registers, r => (int)r);
        }

        public void WriteMultipleRegisters(int startingAddress, int[] values) {
            ushort[] registers = Array.ConvertAll(values, v => (ushort)v);
            Check(modbus_write_registers(ctx, startingAddress, registers.Length, registers));
        }

        public void Disconnect() {
            // This frees the context, so this client cannot connect again, unlike EasyModbus,
            // where Connect after Disconnect opens a new socket.
            modbus_close(ctx);
            modbus_free(ctx);
        }
    }
}
