/*
 * Turns an upload tag with business type 0x11 into a list of floats, and TempHumi reads Interval,
 * CollecTime and DataList after calling resolve. Each value comes from 8 hex characters, parsed
 * pairwise into four bytes and read with BitConverter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SensorHub.Servers.Commands.RALDEZACommands;
using SensorHub.Servers;

namespace SensorHub.TempHumi
{
    public class HumiTagHandler : TagHandler
    {

        public override bool isThisTag(Tag tag)
        {
            if (tag is UploadTag)
            {
                UploadTag _tag = tag as UploadTag;
                return _tag.BizType == 0x11;
            }
            return false;
        }

        public override void resolve(Tag tag, RaldezaSession session)
        {
            UploadTag _tag = tag as UploadTag;
            Interval = _tag.CollectInter;
            CollecTime = _tag.CollectTime;
            int len = _tag.Len;
            DataList = new List<object>();
            string str = _tag.DataValue;
            int available = str == null ? 0 : str.Length / 8;
            // Takes the smaller of Len/4 and the number of whole 8-character groups, so a short or
            // null DataValue cannot overrun. For example, Len 8 with 12 characters gives min(2, 1)
            // = 1 value.
            int num = Math.Min(len / 4, available);
            for (int i = 0; i < num; i++)
            {
                DataList.Add(strHexToFloat(str.Substring(i * 8, 8)));
            }
        }
        float strHexToFloat(string src)
        {
            if (src.Length != 8) return 0;
            byte[] b = new byte[4];
            // The first hex pair becomes byte 0, which on a little-endian machine is the lowest
            // byte of the float.
            b[0] = byte.Parse(src.Substring(0, 2), NumberStyles.HexNumber);
            b[1] = byte.Parse(src.Substring(2, 2), NumberStyles.HexNumber);
            b[2] = byte.Parse(src.Substring(4, 2), NumberStyles.HexNumber);
            b[3] = byte.Parse(src.Substring(6, 2), NumberStyles.HexNumber);
            return BitConverter.ToSingle(b, 0);
        }
    }
}
