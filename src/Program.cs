/*
 * Passes a 16-character text between programs through eight Modbus holding registers on a local
 * server. The first argument picks the direction: RD reads registers 0 to 7 and unpacks them into
 * text, and WR packs the remaining arguments into those registers. Whatever ends up in rxReg
 * replaces Output.txt in the current directory: the read text, an error message, or the unchanged
 * placeholder after a write.
 */
using System;
using System.IO;

/**
*Message string transfer between applications
*/

namespace MBSTR {
    internal class Program {
        public static void Main(string[] args) {
            // Both placeholders are exactly 16 characters, two for each of the eight registers; RD
            // uses rxReg's character array as its 16-slot buffer.
            string rxReg = "rxNull          ";
            string txReg = "txNull          ";
            EasyModbus.ModbusClient modbusClient;
            int[] readValue;
            int startingAddress;
            char[] readCharArray;
            
            int[] writeValue;
            int j;


            if(args.Length == 0) {
                rxReg = "Please enter an argument.";
            } else if(args[0] != "RD" && args[0] != "WR" ) {
                rxReg = "First argument must be RD or WR.";
            } else {
                try {
                    // Modbus TCP on the local machine at port 502; a failure to connect, read or
                    // write falls through to the catch below.
                    modbusClient = new EasyModbus.ModbusClient("127.0.0.1", 502);
                    modbusClient.Connect();
                    readValue = new int[8];

                    if(args[0] == "RD") {
                        startingAddress = 0;
                        readValue = modbusClient.ReadHoldingRegisters(startingAddress, 8);
                        readCharArray = rxReg.ToCharArray();
                        for(int i = 0; i < readValue.Length; i++) {
                            // Puts the high byte first, so a register holding 16706 gives 'A' then
                            // 'B'.
                            readCharArray[2*i] = (char)((readValue[i] >> 8) & 0xFF);
                            readCharArray[2*i + 1] = (char)((readValue[i]) & 0xFF);
                        }
                        rxReg = new string(readCharArray);
                    } else if(args[0] == "WR" && args.Length > 1 && args[1] != null) {
                        writeValue = new int[8];
                        txReg = "";
                        // Joins the words with single spaces and stops once the text reaches 16
                        // characters, so "hello world" is padded to 16 characters; characters past
                        // the sixteenth are never packed.
                        for(j = 1; j < args.GetLength(0); j++) {
                            txReg += args[j];
                            if(txReg.Length >= 16){break;}
                            txReg += " ";
                        }
                        txReg = txReg.PadRight(16);

                        for(int i = 0; i < 8; i++) {
                            // Packs two characters per register: "AB" gives 256*65+66 = 16706.
                            // A character above 0xFF keeps only its low byte, as RD reads it.
                            writeValue[i] = ((256 * (txReg[2*i] & 0xFF)) + (txReg[(2*i) + 1] & 0xFF));
                        }
                        modbusClient.WriteMultipleRegisters(0, writeValue);
                    } else {
                        rxReg = "Second argument (string) is null."; 
                    }
                    modbusClient.Disconnect();
                } catch (Exception) {
                    // Every exception, including a read or write error after a successful connect,
                    // is reported with this one message.
                    rxReg = "Server is not responding.";
                }
            }


            // The file is replaced on each run, so it holds only this run's single line.
            if(File.Exists(Directory.GetCurrentDirectory() + "\\Output.txt")) {
                File.Delete(Directory.GetCurrentDirectory() + "\\Output.txt");
            }

            using (StreamWriter outputFile = new StreamWriter(Directory.GetCurrentDirectory() + "\\Output.txt"))
                outputFile.WriteLine(rxReg);
        }
    }
}
