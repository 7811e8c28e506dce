/*
 * Maps one row of the ArticleClass table for Dapper.Contrib, keyed by Id; deleting sets IsDeleted
 * and keeps the row.
 */
using Dapper.Contrib.Extensions;
using System;

namespace Domain.DataEntiy
{
    [Table("ArticleClass")]
    public class ArticleClass
    {
        [Key]
        public long Id { get; set; }
        public string ClassName { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreateTime { get; set; }
        public long CreateUserID { get; set; }
    }
}
