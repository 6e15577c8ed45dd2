/*
 * One activity-log record: a numeric event Code, a timestamp, and generic integer and string slots
 * whose meaning depends on Code, as ActLogManager fills them.
 */
namespace Britevex
{
    using System;
    using System.ComponentModel;

    public class ActLog
    {
        public int Rid;
        /// <summary>
        /// DefaultValue only marks the default for serializers and designers; it does not set the
        /// field.
        /// </summary>
        [DefaultValue((byte)0)]
        public byte Dev;
        [DefaultValue((byte)0)]
        public byte Offline;
        public DateTime T;
        public short Code;
        [DefaultValue(0)]
        public int I0;
        [DefaultValue(0)]
        public int I1;
        [DefaultValue(0L)]
        public long Bi0;
        [DefaultValue(0L)]
        public long Bi1;
        [DefaultValue((short)0)]
        public short Si0;
        [DefaultValue((short)0)]
        public short Si1;
        [DefaultValue((byte)0)]
        public byte Ti0;
        [DefaultValue((byte)0)]
        public byte Ti1;
        [DefaultValue("")]
        public string S0;
        [DefaultValue("")]
        public string S1;
    }
}
