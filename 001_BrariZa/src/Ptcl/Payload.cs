namespace BrariZa.Ptcl
{
    // payload数据, 由一条协议命令名包含的数据
    public interface Payload
    {
        // 转换的bytes字节
        byte[] ToBytes(int ptclVer, int softVer);
    }
}
