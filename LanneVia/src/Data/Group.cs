/*
 * Pairs a question ID with a subscribe flag.
 */
using System;
namespace LanneVia.Data
{
    public class Group
    {
        public Guid QuestionId { get; set; }

        public bool Subscribe { get; set; }
    }
}
