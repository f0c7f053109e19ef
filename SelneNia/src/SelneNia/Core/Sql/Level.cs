namespace SelneNia.Core.Sql
{
    /// <summary>The level of the object whose children a page of tiles shows.</summary>
    public enum Level { None, Instance, Schema, Table }
}
