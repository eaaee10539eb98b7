// Stand-in for the AntiCheat Toolkit's obscured types (values kept hidden in memory against
// cheating tools): they hold the plain value, with the conversions the code uses.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        readonly int value;
        ObscuredInt(int value) { this.value = value; }
        public static implicit operator ObscuredInt(int v) { return new ObscuredInt(v); }
        public static implicit operator int(ObscuredInt v) { return v.value; }
        public static ObscuredInt operator --(ObscuredInt v) { return new ObscuredInt(v.value - 1); }
        public override string ToString() { return value.ToString(); }
    }

    public struct ObscuredBool
    {
        readonly bool value;
        ObscuredBool(bool value) { this.value = value; }
        public static implicit operator ObscuredBool(bool v) { return new ObscuredBool(v); }
        public static implicit operator bool(ObscuredBool v) { return v.value; }
        public override string ToString() { return value.ToString(); }
    }
}
