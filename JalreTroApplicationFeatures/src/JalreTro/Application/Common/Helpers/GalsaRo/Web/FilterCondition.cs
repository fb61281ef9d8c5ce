namespace JalreTro.Application.Common.Helpers.GalsaRo.Web
{
    /// <summary>
    /// One grid filter: a column, an operator name such as "Contains" or "Equals", and the value
    /// as text. SQLHelper.BuildSqlWhereClause turns a list of them into a WHERE clause.
    /// </summary>
    public class FilterCondition
    {
        public string Property { get; set; }
        public string Operator { get; set; }
        public string? Value { get; set; }
    }
}
