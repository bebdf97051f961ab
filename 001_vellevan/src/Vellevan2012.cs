/*
 * Builds a machine code from the first disk drive that WMI reports, using its PNPDeviceID and
 * Size, hashed twice with MD5. It then issues and checks registration codes that are MD5-derived
 * digit strings of the module name, machine code, edition text and a number. CheckRegCode fills
 * the static _LocalDiskCode cache on first use, then tries the full-edition code and next each
 * trial day from 1 to 365.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Management;


namespace vellevan
{
	/// <summary>
	/// Vellevan4_NET_2012 的摘要说明。
	/// </summary>
	public class Vellevan2012
	{
		/// <summary>
		/// Static, so one cached machine code is shared by every instance; only CheckRegCode
		/// assigns it.
		/// </summary>
		public static string _LocalDiskCode="";  //获取本地硬盘唯一编码
		/// <summary>
		/// AQLB组件构造函数
		/// </summary>
		public Vellevan2012()
		{

		}
		/// <summary>
		/// 获取本地硬盘唯一编码
		/// </summary>
		/// <returns></returns>
		public string GET_LocalDiskCode()
		{
			// This local hides the static field, so the call never updates the shared cache.
			string _LocalDiskCode="";
			_LocalDiskCode= jm_code(); 
			return _LocalDiskCode;
		}
		


		/// <summary>
		/// 获取产品注册码
		/// </summary>
		/// <param name="Mod">模块名称如：方案管理SCGL</param>
		/// <param name="LocalDiskCode">本地硬盘唯一编码</param>
		/// <param name="Version">版本类型(试用版)如果注册码是正式版编码正式版</param>
		/// <param name="V_Num">试用版时为推算序列号,其他版本为版本编码</param>
		/// <returns>注册码</returns>
		public string GET_REG_CODE(string Mod,string LocalDiskCode,string Version,string V_Num)
		{
			string _RCODE="";
			// The parts are joined with no separator, so only the combined text decides the code.
			_RCODE=REG(Mod+LocalDiskCode+Version+V_Num);
			return _RCODE;
		}


		/// <summary>
		/// 验证注册
		/// </summary>
		/// <param name="Mod">组件模块名称如：日志管理模块</param>
		/// <param name="RegCode">验证注册码</param>
		/// <param name="V_Num">版本编码</param>
		/// <returns>合法：genuine 试用：probationary#天数 不合法：illegal</returns>
		public string CheckRegCode(string Mod,string RegCode,string V_Num)
		{
			//判断注册码是否只试用，如知识用返回试用值编码  probationary
			//否则验证注册码
			string result="illegal";			
			string LocalDiskCode="";
			if(_LocalDiskCode.Trim()=="")_LocalDiskCode=GET_LocalDiskCode();
			  LocalDiskCode=_LocalDiskCode;
			string _RCODE="0";

			//验证正式注册码是否合法
			_RCODE=REG(Mod+LocalDiskCode+"正式版"+V_Num);
			
			if(_RCODE.Trim()==RegCode.Trim())
				result="genuine";			

			if(result!="genuine")
			{
				// Tries up to 365 hashes and reports the first matching day count.
				for(int i=1;i<366;i++)
				{
					_RCODE=REG(Mod+LocalDiskCode+"试用版"+i.ToString()+V_Num);
					if(_RCODE.Trim()==RegCode.Trim())
					{
						result="probationary#"+i.ToString();
						break;
					}
				}				
			}

			if(!(result.IndexOf("probationary")>=0 || result=="genuine"))
			{
				result="illegal";
			}
			return result;
		}


		/// <summary>
		/// 对指定文字数据进行MD5运算并返回验证的字符串
		/// </summary>
		/// <param name="REG_ID">需要验证的字符串</param>
		/// <returns>验证后的字符串</returns>
		private string REG(string REG_ID)
		{
			string result="";
			result=resutl_code(REG_ID);
			return result;
		}


		#region 加密类
		/// <summary>
		/// 用MD5对指定的数据进行加密并对加密后的二进制数据进行编码处理并返回编码结果
		/// </summary>
		/// <param name="pwd">需要生成验密码的字符串</param>
		/// <returns>验证密码的输出字符串</returns>
		private string resutl_code(string pwd)
		{
			MD5 Md5= MD5.Create();			
			byte[] b = Md5.ComputeHash(Encoding.Unicode.GetBytes(pwd));
			string ss="";
			// "X" does not pad, so byte 0x0A gives "A" and 0xAB gives "AB", making the hex text 16
			// to 32 characters long.
			for(int i=0;i<b.Length;i++) 
			{
				ss+=b[i].ToString("X");  //后X   
			}
			string output="";
			for(int i=0;i<ss.Length;i++)
			{
				char temp=Convert.ToChar(ss[i].ToString());
				// For example, i=0 always gives 18, and '3' (code 51) at i=1 gives 51*1-1+18=68.
				int char_code=((int)temp)*i-i+18;
				output+=char_code.ToString();
			}
			// Keeps only the last 40 digits.
			if(output.Length>40)output=output.Substring(output.Length-40);
			return output;
		}
		#endregion
		private string G_HD()
		{
			string s1 = "";
			string s2="";
			ManagementClass mc=new ManagementClass("Win32_DiskDrive");
			ManagementObjectCollection moc=mc.GetInstances();
		
			foreach(ManagementObject mo in moc)
			{
				s2=mo.Properties["Size"].Value.ToString();
				s1=mo.Properties["PNPDeviceID"].Value.ToString()+s2;
				// Stops at the first drive whose combined text is non-empty; with no drives, only
				// the suffix is returned.
				if(s1!="")break;
			}
			return s1.ToString()+"LocalDiskCode";
		}


	
	/// <summary>
	/// 对序列号编码
	/// </summary>
	/// <returns>对原始编码进行加密运算后的编码</returns>
	private string jm_code()
	{
		string pwd=G_HD(); 
		//对序列号编码
		MD5 md51= MD5.Create();
		byte[] b = md51.ComputeHash(Encoding.Unicode.GetBytes(pwd));
		string t="";
		for(int i=0;i<b.Length;i++) 
		{
			t+=b[i].ToString("X");  //后X   
		}
		// The second hash is taken over the hex text of the first hash, not over its raw bytes.
		b = md51.ComputeHash(Encoding.Unicode.GetBytes(t));
		string t2="";
		for(int i=0;i<b.Length;i++) 
		{
			t2+=b[i].ToString("X");  //后X   
		}
		return t2;
	}
	}
}
