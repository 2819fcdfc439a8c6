/*
 * Flattens a set of comments into display order, with each top-level comment followed by its
 * direct replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanneVia.Data;

namespace LanneVia.Views.Templates
{
    public class CommentListCreator
    {
        public static List<QuestionComments> SetupComments(List<QuestionComments> allComments)
        {
            List<QuestionComments> commentList = new List<QuestionComments>();

            // A null input yields an empty list rather than null.
            if (allComments != null)
            {
                foreach (QuestionComments c in allComments)
                {
                    // Top-level comments keep their input order. Replies are added only under the
                    // top-level comment they answer, so a reply to a reply is not included.
                    if (c.ParentCommentID == null)
                    {
                        commentList.Add(c);
                        // Replies sort oldest first: created second, then first, becomes first,
                        // then second.
                        List<QuestionComments> childComments = allComments.Where(r => r.ParentCommentID == c.CommentID).OrderBy(d => d.CreationDate).ToList();
                        if (childComments.Count() > 0)
                        {
                            foreach (QuestionComments rc in childComments)
                            {
                                commentList.Add(rc);
                            }
                        }
                    }
                }
            }
            return commentList;
        }
    }
}
