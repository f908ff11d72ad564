// Stand-in for the Inventors.ECP device communication library, written from its caller in
// LabBench.Instruments.DISPLAY (Functions/UploadImage.cs): only the members it calls. A device
// function carries its request as a packet that really holds the bytes put into it; nothing is sent
// over a wire, the simulated device reads the function it is given.
using System;

namespace Inventors.ECP
{
    /// <summary>
    /// A packet of a fixed number of bytes.
    /// </summary>
    public class Packet
    {
        private readonly byte[] data;

        public Packet(int length) => data = new byte[length];

        public int Length => data.Length;

        public void InsertByte(int index, byte value) => data[index] = value;

        public byte GetByte(int index) => data[index];
    }

    /// <summary>
    /// Creates the function with the given code, e.g. when the device receives a request.
    /// </summary>
    public class FunctionDispatcher
    {
        public FunctionDispatcher(byte code, Func<DeviceFunction> factory)
        {
            Code = code;
            Create = factory;
        }

        public byte Code { get; }

        public Func<DeviceFunction> Create { get; }
    }

    /// <summary>
    /// A function of a device: a request packet of requestLength bytes sent to it.
    /// </summary>
    public abstract class DeviceFunction
    {
        protected DeviceFunction(int requestLength, int responseLength)
        {
            Request = new Packet(requestLength);
        }

        public abstract byte Code { get; }

        public Packet Request { get; }

        protected virtual bool IsRequestValid() => true;

        public abstract FunctionDispatcher CreateDispatcher();

        public abstract int Dispatch(dynamic listener);
    }
}
