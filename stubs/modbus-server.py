#!/usr/bin/python3
# Stand-in for the Modbus TCP server (the device or other application) that MBSTR talks to:
# holding registers from address 0, starting at 0, kept while it runs, for any unit id.
from pymodbus.datastore import ModbusSequentialDataBlock, ModbusSlaveContext, ModbusServerContext
from pymodbus.server import StartTcpServer

slave = ModbusSlaveContext(hr=ModbusSequentialDataBlock(0, [0] * 100))
StartTcpServer(context=ModbusServerContext(slaves=slave, single=True), address=("127.0.0.1", 502))
