/*
 * Three flags telling which AVX instruction set levels a CPU supports.
 */
namespace welreTix.netcore.Data;

public class CpuAvxInfo
{
    public bool AvxSupported { get; set; }
    public bool Avx2Supported { get; set; }
    public bool Avx512Supported { get; set; }
}
