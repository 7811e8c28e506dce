/*
 * Maps one row of the Article table for Dapper.Contrib. Id is the key, ClassID holds the Id of an
 * ArticleClass row, and deleting only sets IsDeleted, after which the API treats the row as
 * missing.
 */
using Dapper.Contrib.Extensions;
using System;

namespace Domain.DataEntiy
{
    [Table("Article")]
    public class Article
    {
        [Key]
        public long Id { get; set; }
        public long ClassID { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Author { get; set; }
        public string Source { get; set; }
        public string ImgUrl { get; set; }
        public string Detail { get; set; }
        public bool IsPublish { get; set; }
        public int Sort { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreateTime { get; set; }
        public long CreateUserID { get; set; }
    }
}
