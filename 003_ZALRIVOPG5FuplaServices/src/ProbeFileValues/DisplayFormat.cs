namespace ZALRIVO.PG5.Fupla.Services.ProbeFileValues
{
    /// <summary>
    /// Display format of a probe. The numeric value is written in probe files as TYP(n).
    /// </summary>
    public enum DisplayFormat
    {
        BINARY = 0,
        Signed,
        LongInteger,
        FloatingPoint,
        S8
    }
}
