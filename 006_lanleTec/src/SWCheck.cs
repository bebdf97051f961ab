using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 校验类：由源路径得到备份目录名，主机与备机须算出相同的结果
/// </summary>
public class SWCheck
{
    /// <summary>
    /// 文本的MD5，32位大写十六进制
    /// </summary>
    public static string GetMd5(string text)
    {
        MD5 md5 = new MD5CryptoServiceProvider();
        byte[] retVal = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
        return BitConverter.ToString(retVal).Replace("-", "");
    }
}
