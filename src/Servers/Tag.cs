using System;
using System.Text;

namespace SensorHub.Servers.Commands.RALDEZACommands
{
    /// <summary>
    /// One tag of a frame: its OID, its declared value length in bytes and its value as hex text,
    /// which is shorter than declared when the frame ends first.
    /// </summary>
    public class Tag
    {
        public string Oid;
        public int Length;
        public string Value;

        /// <summary>The hex text of count bytes from byte start on, as much of it as is there.</summary>
        protected string Part(int start, int count)
        {
            start = Math.Min(start * 2, Value.Length);
            return Value.Substring(start, Math.Min(count * 2, Value.Length - start));
        }

        protected int Number(int start, int count)
        {
            return Convert.ToInt32(Part(start, count), 16);
        }

        protected string Ascii(int start, int count)
        {
            return Encoding.ASCII.GetString(Convert.FromHexString(Part(start, count)));
        }
    }

    public class SystemDateTag : Tag
    {
        public string CollectDate => string.Format("20{0:D2}-{1:D2}-{2:D2}", Number(0, 1), Number(1, 1), Number(2, 1));
    }

    public class UploadTag : Tag
    {
        public int BizType => Number(0, 1);
        public string CollectTime => string.Format("{0:D2}:{1:D2}:{2:D2}", Number(1, 1), Number(2, 1), Number(3, 1));
        public int CollectInter => Number(4, 2);
        public string DataValue => Part(6, Len);
        /// <summary>Bytes of readings, as declared.</summary>
        public int Len => Length - 6;
    }

    public class CellTag : Tag
    {
        public int Cell => Number(0, 1);
    }

    public class PCITag : Tag
    {
        public int PCI => Number(0, 2);
    }

    public class RSRPTag : Tag
    {
        public float RSRP => (short)Number(0, 2) / 10f;
    }

    public class SNRTag : Tag
    {
        public float SNR => (short)Number(0, 2) / 10f;
    }

    public class SensorException0Tag : Tag
    {
        public int state => Number(0, 1);
    }

    public class SensorException1Tag : Tag
    {
        public int state => Number(0, 1);
    }

    public class SensorStartupTag : Tag
    {
        public string IMEI => Ascii(0, 15);
        public string ICCID => Ascii(15, 20);
    }
}
