/*
 * Decodes a register dump: a 32-bit register count read from LastIndex, followed by that many
 * address/value pairs of 32-bit integers. SetRegistersDetails collects the pairs into
 * RegisterTuple objects. The count must be read before SetRegistersDetails runs.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using System.Collections.Generic;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Periphery
{
    [EventType(3, 4)]
    public class DumpPeripheryInfo : GenericInfo
    {
       
        internal DumpPeripheryInfo(byte[] arr) : base(arr)
        {
            NumberOfRegisters = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            SetRegistersDetails();
        }

        private void SetRegistersDetails()
        {
            // Each register takes 8 bytes, so a count of 2 consumes 16 bytes after the count. A
            // negative count makes the List constructor throw ArgumentOutOfRangeException.
            List<RegisterTuple> registerValues = new List<RegisterTuple>(NumberOfRegisters);
            for (int i = 0; i < NumberOfRegisters; i++)
            {
                int address = BitConverter.ToInt32(ArrBytes, LastIndex);
                LastIndex += 4;
                int value = BitConverter.ToInt32(ArrBytes, LastIndex);
                LastIndex += 4;
                registerValues.Add(new RegisterTuple(address, value));
            }

            RegisterDetails = registerValues.ToArray();
        }
        
        internal int NumberOfRegisters { get; }

        public RegisterTuple[] RegisterDetails { get; private set; }
    }


    public class RegisterTuple
    {
        internal RegisterTuple(int regAddress, int regValue)
        {
            RegAddress = regAddress;
            RegValue = regValue;
        }
        internal int RegAddress { get; }
        internal int RegValue { get; }

        /// <summary>
        /// Both values print as eight hex digits; for example, address 0x1234 with value 255 gives
        /// "0x00001234 = 0x000000FF". Negative values show their two's-complement bits.
        /// </summary>
        public override string ToString()
        {
            return $"0x{RegAddress:X8} = 0x{RegValue:X8}";
        } 
    }
    

}
