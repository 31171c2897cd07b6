using System;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core.Reports;

namespace ZALRIVO.PG5.Fupla.Model.Core.Serialization
{
    /// <summary>
    /// Handles parsing and formatting of fupla comments definitions.
    /// </summary>
    /// <remarks>
    /// Comment definition are Strings with the following format:
    /// posX posY-expanded text
    /// - posX : X coordinate of the comment, an integer number.
    /// - posY : Y coordinate of the comment, an integer number.
    /// - expanded : display mode of the comment, '0' = collapsed, '1' = expanded
    /// - text : Text of the comment, a string
    /// </remarks>
    internal class CommentParser
    {
        /// <summary>
        /// Parse a string containing a comment definition according to the rules described in the CommentParser class.
        /// </summary>
        /// <remarks>An invalid comment definition results in a false return value and an InvalidCommentDefinition report.</remarks>
        public static bool ParseComment(string definition, out string text, out Point position, out bool expanded, out Report report)
        {
            text = String.Empty;
            position = new Point();
            expanded = false;
            report = null;

            if (String.IsNullOrEmpty(definition))
                return false;

            // Null or empty input returns false without a report; every other failure sets an
            // InvalidCommentDefinition report.
            int tokenStartIndex = 0;
            int tokenEndIndex = definition.IndexOf(' ');
            if (tokenEndIndex == -1)     // space is mandatory between text and position fields
            {
                report = new InvalidCommentDefinition(definition);
                return false;
            }
            // Tokens are read strictly in order; each case sets where the next token starts and
            // ends.
            for (int tokenNum = 0; tokenNum < 4; tokenNum++)
            {
                int valueX;
                int valueY;
                switch (tokenNum)
                {
                    case 0:
                        // Length equals the end index here only because the first token starts at
                        // 0.
                        if (!Int32.TryParse(definition.Substring(tokenStartIndex, tokenEndIndex), out valueX))
                        {
                            report = new InvalidCommentDefinition(definition);
                            return false;
                        }
                        position.X = valueX;
                        tokenStartIndex = tokenEndIndex + 1;
                        // Searching for the dash after the space lets a negative Y such as "5 -3-1
                        // text" fail the parse, because the dash found is the sign.
                        tokenEndIndex = definition.IndexOf('-', tokenStartIndex);
                        if (tokenEndIndex == -1)
                        {   // dash is mandatory between posX, posY fields
                            report = new InvalidCommentDefinition(definition);
                            return false;
                        }
                        break;
                    case 1:
                        if (!Int32.TryParse(definition.Substring(tokenStartIndex, tokenEndIndex - tokenStartIndex), out valueY))
                        {
                            report = new InvalidCommentDefinition(definition);
                            return false;
                        }
                        position.Y = valueY;
                        tokenStartIndex = tokenEndIndex+1;
                        tokenEndIndex = definition.IndexOf(' ', tokenStartIndex);
                        if (tokenEndIndex == -1)
                        {   // space is mandatory between posX,posY and expanded fields
                            report = new InvalidCommentDefinition(definition);
                            return false;
                        }
                        break;
                    case 2:
                        int val = 0;
                        if (!Int32.TryParse(definition.Substring(tokenStartIndex, tokenEndIndex-tokenStartIndex), out val))
                        {
                            report = new InvalidCommentDefinition(definition);
                            return false;
                        }
                        // Any non-zero integer counts as expanded, so "2" is accepted as well as
                        // "1".
                        expanded = val != 0;
                        tokenStartIndex = tokenEndIndex + 1;
                        tokenEndIndex = -1;
                        break;
                    case 3:
                        // The text is everything after the expanded flag, so it may hold spaces
                        // and dashes and may be empty.
                        text = definition.Substring(tokenStartIndex);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Formats the fupla comment properties into a valid comment definition
        /// </summary>
        /// <returns>A valid comment definition String</returns>
        public static string FormatComment(Comment comment)
        {
            // Produces the form read by ParseComment, for example "10 20-1 Hello". A negative Y
            // would not parse back.
            return String.Format("{0} {1}-{2} {3}"
                , comment.Position.X
                , comment.Position.Y
                , comment.Expanded ? "1" : "0"
                , comment.Text);
        }
    }
}
