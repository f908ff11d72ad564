/*
 * Wraps an image record as device function 0x12: one constructor copies the record's serialized
 * bytes into the request, and Image rebuilds a record from those request bytes. The parameterless
 * constructor gives the instance that CreateDispatcher produces for that code.
 */
using Inventors.ECP;

namespace LabBench.Instruments.DISPLAY.Functions
{
    public class UploadImage : DeviceFunction
    {
        public override byte Code => 0x12;

        public UploadImage(): base(0,0)
        { }

        public UploadImage(ImageRecord record): base(record.Length, 0)
        {
            var bytes = record.ToBytes();
            for (int i = 0; i < record.Length; ++i)
                Request.InsertByte(i, bytes[i]);
        }

        public ImageRecord Image
        {
            get
            {
                var bytes = new byte[Request.Length];
                for (int i = 0; i < Request.Length; ++i)
                    bytes[i] = Request.GetByte(i);
                return new ImageRecord(bytes);
            }
        }

        /// <summary>
        /// A zero-length request, as made by the parameterless constructor, counts as invalid.
        /// </summary>
        protected override bool IsRequestValid() => Request.Length > 0;

        public override FunctionDispatcher CreateDispatcher() => new FunctionDispatcher(Code, () => new UploadImage());

        /// <summary>
        /// Because listener is dynamic, the Accept overload is chosen at run time from this
        /// object's type.
        /// </summary>
        public override int Dispatch(dynamic listener) => listener.Accept(this);

        public override string ToString() => "[0x12] Upload Image";
    }
}
