/*
 * Decodes an upload tag with business type 0x08 into temperature floats for TempHumi, and fills
 * Interval, CollecTime and DataList, which the caller reads once resolve returns. Every 8 hex
 * characters are parsed into four bytes and read with BitConverter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SensorHub.Servers.Commands.RALDEZACommands;
using SensorHub.Servers;

namespace SensorHub.TempHumi
{
    public class TempTagHandler : TagHandler
    {
        public override bool isThisTag(Tag tag)
        {
            if (tag is UploadTag)
            {
                UploadTag _tag = tag as UploadTag;
                return _tag.BizType == 0x08;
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
            // The count is limited by both Len/4 and the whole 8-character groups present. For
            // example, Len 12 with 16 characters yields 2 values.
            int num = Math.Min(len / 4, available);
            for (int i = 0; i < num; i++)
            {
                DataList.Add(strHexToFloat(str.Substring(i * 8, 8)));
            }
        }
        float strHexToFloat(string src)
        {
            // A group that is not 8 characters long gives 0. Invalid hex digits make byte.Parse
            // throw.
            if (src.Length != 8) return 0;
            byte[] b = new byte[4];
            b[0] = byte.Parse(src.Substring(0, 2), NumberStyles.HexNumber);
            b[1] = byte.Parse(src.Substring(2, 2), NumberStyles.HexNumber);
            b[2] = byte.Parse(src.Substring(4, 2), NumberStyles.HexNumber);
            b[3] = byte.Parse(src.Substring(6, 2), NumberStyles.HexNumber);
            return BitConverter.ToSingle(b, 0);
        }
    }
}
