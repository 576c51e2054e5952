namespace BrariZa.Data
{
    /// <summary>
    /// 数据存储接口
    /// </summary>
    public interface DataStore
    {
        /// <summary>
        /// 保存数据, 并非实时保存
        /// </summary>
        /// <param name="data"></param>
        void Store(ChannelData data);
        /// <summary>
        /// 强制写入到存储
        /// </summary>
        void Flush();
        /// <summary>
        /// 获取存储类型
        /// </summary>
        /// <returns></returns>
        DataStoreType GetType();
    }

    /// <summary>
    /// 返回存储类型
    /// </summary>
    public enum DataStoreType
    {
        /// <summary>
        /// GetType() on the interface returns one of these, hiding object.GetType for calls made
        /// through DataStore.
        /// </summary>
        FIlE,HTTP
    }


}
