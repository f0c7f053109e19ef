namespace SelneNiaCore
{
    /// <summary>Column ordinals of the GetTableColumnTypes and GetIndexColumnTypes results.</summary>
    public enum IndexTableColumnsIndex
    {
        DataType = 0,
        ObjectId = 1
    }
}
