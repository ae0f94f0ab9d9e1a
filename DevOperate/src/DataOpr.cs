/*
 * Extension methods turn loosely typed values, mostly DataRow cells, into primitives. Null or
 * DBNull returns the caller's default. ToObject uses these converters to copy a row into a new
 * object property by property through reflection. CreateXml starts an XML document with a
 * declaration and an empty root.
 */
using System;
using System.Data;
using System.Xml;
using System.Reflection;
using System.Globalization;
using System.Linq.Expressions;

namespace DevOperate
{
	public static class DataOpr
	{
		public static char GetDecimalPoint()
		{
			return '.';
		}
		public static int GetDecimalDigits(this double value)
		{
			// value.ToString() follows the current culture, so 3.125 gives 3, while a comma
			// separator or exponent text such as "1E-05" gives 0.
			string[] arrD = value.ToString().Split(new[] { GetDecimalPoint() });
			if (arrD.Length > 1)
				return arrD[1].Length;
			else
				return 0;
		}
		/// <summary>
		/// A call with no arguments binds to the instance ToString, so this extension runs only
		/// when format or def is passed, as ToObject does.
		/// </summary>
		public static string ToString(this Object obj, string format = "{0}", string def = "")
		{
			string ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			ret = string.Format(format, obj);
			return ret;
		}
		public static bool ToBoolean(this Object obj, bool def = false)
		{
			bool ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			string strObj = obj.ToString().ToLower();
			// Only "true" or "1", in any case, give true; other text such as "yes" gives false,
			// not def.
			ret = strObj == "true" || strObj == "1";
			return ret;
		}
		public static int ToInt32(this Object obj, int def = 0)
		{
			int ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			// TryParse sets ret to 0 on failure, so def covers only null or DBNull: "12.5" with
			// def 5 returns 0. The integer converters below behave the same way.
			int.TryParse(obj.ToString(), out ret);
			return ret;
		}
		public static uint ToUint32(this Object obj, uint def = 0)
		{
			uint ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			uint.TryParse(obj.ToString(), out ret);
			return ret;
		}
		public static long ToLong(this Object obj, long def = 0)
		{
			long ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			long.TryParse(obj.ToString(), out ret);
			return ret;
		}
		public static byte ToByte(this Object obj, byte def = 0)
		{
			byte ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			byte.TryParse(obj.ToString(), out ret);
			return ret;
		}
		public static sbyte ToSbyte(this Object obj, sbyte def = 0)
		{
			sbyte ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			sbyte.TryParse(obj.ToString(), out ret);
			return ret;
		}
		public static short ToInt16(this Object obj, short def = 0)
		{
			short ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			short.TryParse(obj.ToString(), out ret);
			return ret;
		}
		public static ushort ToUint16(this Object obj, ushort def = 0)
		{
			ushort ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			ushort.TryParse(obj.ToString(), out ret);
			return ret;
		}
		public static double ToDouble(this object obj, double def = 0)
		{
			double ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			if (obj is double)
				return (double)obj;
			if (obj is string)
				obj = obj.ToString().Replace(DataOpr.GetDecimalPoint(), '.');
			double.TryParse(obj.ToString(), NumberStyles.Float, new CultureInfo("zh-CN"), out ret);
			return ret;
		}
		public static decimal ToDecimal(this object obj, decimal def = 0)
		{
			decimal ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			if (obj is double)
				return Convert.ToDecimal(obj);
			if (obj is string)
				obj = obj.ToString().Replace(DataOpr.GetDecimalPoint(), '.');
			decimal.TryParse(obj.ToString(), NumberStyles.Float, new CultureInfo("zh-CN"), out ret);
			return ret;
		}
		public static float ToFloat(this object obj, float def = 0)
		{
			float ret = def;
			if (obj is DBNull || obj == null)
			{
				return ret;
			}
			if (obj is double)
				return Convert.ToSingle(obj);
			if (obj is string)
				obj = obj.ToString().Replace(GetDecimalPoint(), '.');
			float.TryParse(obj.ToString(), NumberStyles.Float, new CultureInfo("zh-CN"), out ret);
			return ret;
		}

		/// <summary>
		/// Public properties are filled from columns with the same name through the converters
		/// above. Null or unparsable cells become 0, false or "". Properties with no column, or of
		/// an unlisted type such as DateTime, keep what the constructor set.
		/// </summary>
		public static T ToObject<T>(this DataRow dr) where T : new()
		{//不使用预制的转换函数，自己解析。缺陷：datarow到结构体的转换功能。
			T res = new T();
			PropertyInfo[] prs = res.GetType().GetProperties();
			for (int i = 0; i < prs.Length; i++)
			{
				string colName = prs[i].Name;
				if (dr.Table.Columns.Contains(colName) == false)
				{
					//无相应列，暂略
				}
				else if (prs[i].PropertyType == typeof(byte))
				{
					prs[i].SetValue(res, dr[colName].ToByte(0), null);
				}
				else if (prs[i].PropertyType == typeof(sbyte))
				{
					prs[i].SetValue(res, dr[colName].ToSbyte(0), null);
				}
				else if (prs[i].PropertyType == typeof(bool))
				{
					prs[i].SetValue(res, dr[colName].ToBoolean(false), null);
				}
				else if (prs[i].PropertyType == typeof(int))
				{
					prs[i].SetValue(res, dr[colName].ToInt32(0), null);
				}
				else if (prs[i].PropertyType == typeof(uint))
				{
					prs[i].SetValue(res, dr[colName].ToUint32(0), null);
				}
				else if (prs[i].PropertyType == typeof(short))
				{
					prs[i].SetValue(res, dr[colName].ToInt16(0), null);
				}
				else if (prs[i].PropertyType == typeof(ushort))
				{
					prs[i].SetValue(res, dr[colName].ToUint16(0), null);
				}
				else if (prs[i].PropertyType == typeof(float))
				{
					prs[i].SetValue(res, dr[colName].ToFloat(0), null);
				}
				else if (prs[i].PropertyType == typeof(double))
				{
					prs[i].SetValue(res, dr[colName].ToDouble(0), null);
				}
				else if (prs[i].PropertyType == typeof(decimal))
				{
					prs[i].SetValue(res, dr[colName].ToDecimal(0), null);
				}
				else if (prs[i].PropertyType == typeof(string))
				{
					prs[i].SetValue(res, dr[colName].ToString("{0}", ""), null);
				}
				else if (prs[i].PropertyType == typeof(long))
				{
					prs[i].SetValue(res, dr[colName].ToLong(0), null);
				}
			}
			return res;
		}

		public static XmlDocument CreateXml(string rootName, out XmlElement root)
		{
			XmlDocument xmldoc = new XmlDocument();
			// rootName must be a valid XML name or LoadXml throws. The root is also handed back
			// through root so callers can append children under it.
			xmldoc.LoadXml(string.Format("<{0}></{0}>", rootName));
			XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
			root = xmldoc.DocumentElement;
			xmldoc.InsertBefore(xmldecl, root);
			return xmldoc;
		}
	}
}
