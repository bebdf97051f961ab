/*
 * Decides whether a file name matches a filter by turning the filter text into one
 * case-insensitive regular expression. SeiriFilter builds the pattern and DoFilte compiles it and
 * tests the name.
 */
using System;
using System.Text.RegularExpressions;

namespace DatabaseBackup.FileWatcher
{
    class FileFilter
    {
        /// <summary>
        /// 去处filter文件名为
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static bool DoFilte(string fileName,string filter)
        {
            // SeiriFilter runs outside the try, so a null filter throws from here instead of
            // returning false.
            string strFilter = SeiriFilter(filter);
            bool bSuccess = false;
            try
            {
                // The pattern has no ^ or $ anchors, so a match anywhere in the name counts. For
                // example, "*.bak" matches "x.bak.txt". An empty filter gives an empty pattern,
                // which matches every name. A pattern that fails to compile is swallowed by the
                // catch and gives false.
                Regex reg = new Regex(strFilter,RegexOptions.IgnoreCase);
                Match match =  reg.Match(fileName);
                bSuccess = match.Success;
            }
            catch 
            { 
            
            }
            return bSuccess;
        }

        public static string SeiriFilter(string filter)
        {
            string strRtn = string.Empty;

            // "*" becomes ".*", and the other listed metacharacters are escaped. For example,
            // "*.bak" becomes ".*\.bak".
            string strTmpHandleRst = filter.Replace(".", "\\.").Replace("*", ".*").Replace("[", "\\[").Replace("]", "\\]").Replace("{", "\\{").
                Replace("}", "\\}").Replace("(", "\\(").Replace(")", "\\)");

            strTmpHandleRst = strTmpHandleRst.Replace("^", "\\^");
            strTmpHandleRst = strTmpHandleRst.Replace("$", "\\$");

            // Each non-empty line of the filter becomes one alternative. For example,
            // "*.bak\n*.trn" gives "(.*\.bak)|(.*\.trn)".
            string[] regStrs = strTmpHandleRst.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < regStrs.Length; i++)
            {
                // Only the text before the first '|' on a line is kept, so the rest of that line
                // is ignored.
                string[] sigReg = regStrs[i].Split('|');
                if (i == 0)
                    strRtn = strRtn + "(" + sigReg[0] + ")";
                else
                    strRtn = strRtn + "|(" + sigReg[0] + ")";
            }
            return strRtn;
        }
    }
}
