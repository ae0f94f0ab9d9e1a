/*
 * Static helpers format byte buffers as hex text, parse string arrays, load a DataTable from XML,
 * generate IDs and addresses, search sorted arrays, merge rows, make GUID keys and build delete
 * statements. FindMaxAddr, GetRandomNum and BuiltNewKey all read the shared CSysMess.ProjectDt
 * table by its addr or guid column. BuiltNewKey also prunes entries from TcpSend.DevFrameList.
 * AutoId reads its cells through DataOpr.ToInt32.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.IO;
using System.Text;
using System.Threading;
using System.Data.SqlClient;
using System.Linq;

namespace DevOperate
{
    public class CCommon
    {
        public static bool presetUseCN;

        #region ByteToString
        /// <summary>
        /// 字节转换为字符
        /// </summary>
        /// <param name="b">字节</param>
        /// <param name="len">要转换的长度</param>
        /// <returns>返回空格分隔的字符串</returns>
        public static string ByteToString(byte[] b, int len)
        {
            string s = "";
            for (int i = 0; i < len; i++)
            {
                // Each byte becomes two uppercase hex digits plus a space, so {0x0A, 0xFF} with
                // len 2 gives "0A FF " with a trailing space; a len past the array end throws.
                s += b[i].ToString("X2") + " ";
            }
            return s;
        }

        /// <summary>
        /// 字节按UTF8编码转换为字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static String ByteToString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// 字节转换为字符
        /// </summary>
        /// <param name="b">字节</param>
        /// <param name="len">要转换的长度</param>
        /// <returns>返回无分隔的十六进制字符串</returns>
        public static string ByteArrToStr(byte[] b, int len)
        {
            string s = "";
            for (int i = 0; i < len; i++)
            {
                // Same digits with no separator: {0x0A, 0xFF} gives "0AFF".
                s += b[i].ToString("X2");
            }
            return s;
        }

        public static byte[] ArrStringToArrByte(string[] arr, bool isHex)
        {
            // A null array returns null. Entries are read as base 16 when isHex ("FF" gives 255)
            // and as decimal otherwise; Convert.ToByte throws on text outside 0–255 or non-numeric
            // text.
            if (arr == null)
                return null;
            byte[] res = new byte[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                if (isHex)
                    res[i] = Convert.ToByte(arr[i], 16);
                else
                    res[i] = Convert.ToByte(arr[i]);
            }
            return res;
        }
        #endregion

        #region XmlStrToDt
        public static DataTable XmlStrToDt(string xmlString)
        {
            // Only an empty string is rejected here; null reaches the reader and throws.
            if (xmlString == "")
                return null;
            System.IO.TextReader reader = new System.IO.StringReader(xmlString);
            DataSet ds = new DataSet();
            ds.ReadXml(reader);

            // Only the first table the XML produced is returned.
            if (ds != null && ds.Tables.Count > 0)
                return ds.Tables[0];
            else
                return null;
        }
        #endregion

        /// <summary>
        /// Returns headEx plus one more than the largest filedName value, padded to len digits by
        /// the "000…" format. With len 4 and rows holding 3 and 7 it gives headEx + "0008"; a null
        /// or empty table gives "0001".
        /// </summary>
        public static string AutoId(string headEx, int len, string filedName, DataTable dt)
        {
            int InitNum = 1;

            if (null == dt)
            {
                return headEx + InitNum.ToString("0".PadLeft(len, '0'));
            }
            else
            {
                InitNum = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Null, DBNull or non-integer cells count as 0, so they never raise the
                    // maximum.
                    int rowNum = DataOpr.ToInt32(dt.Rows[i][filedName], 0);
                    if (rowNum > InitNum)
                    {
                        InitNum = rowNum;
                    }
                }
                InitNum++;
                return headEx + InitNum.ToString("0".PadLeft(len, '0'));
            }
        }

        /// <summary>
        /// Returns the lowest addr from 1 upward that no ProjectDt row uses: with 1, 2 and 4 taken
        /// it gives 3. It returns 0 when the table is null.
        /// </summary>
        public static ushort FindMaxAddr()
        {
            ushort InitNum = 1;
            if (CSysMess.ProjectDt == null)
                return 0;

            while (CSysMess.ProjectDt.Select("addr=" + InitNum).Length != 0)
            {
                Thread.Sleep(1);
                InitNum++;
            }
            return InitNum;
        }

        public static int GetRandomNum()
        {
            // Draws fall in 1..65534 because the upper bound of Next is exclusive. Drawing
            // repeats, with no attempt limit, until the value is unused as addr.
            Random r = new Random((int)DateTime.Now.Ticks);
            int nRet = 0;
            do
            {
                nRet = r.Next(1, 65535);
            } while (CSysMess.ProjectDt != null && CSysMess.ProjectDt.Select("addr=" + nRet).Length != 0);
            return nRet;
        }

        /// <summary>
        /// 反转换
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        public static uint[] ToUInt32Array(string[] Content)
        {
            uint[] Result = new uint[Content.Length];
            for (int i = 0; i < Content.Length; i++)
            {
                Result[i] = Convert.ToUInt32(Content[i].ToString());
            }
            return Result;
        }
        /// <summary>
        /// Bisects an array that must be sorted ascending. An exact hit returns its index.
        /// Otherwise the loop stops once the bracket spans one step, and one of the two bracketing
        /// values is returned instead. An empty array throws on the first read.
        /// </summary>
        public static int binarysearchKey(uint[] array, int targetNum)
        {
            int LowerIndex = 0;
            int UpperIndex = 0;
            UpperIndex = array.Length - 1;
            while (LowerIndex != UpperIndex)
            {
                int TempIndex = (UpperIndex + LowerIndex) / 2;
                int span = UpperIndex - LowerIndex;
                int thisValue = (int)array[TempIndex];
                if (targetNum == thisValue)
                {
                    return TempIndex;
                }
                else if (targetNum > thisValue)
                {
                    LowerIndex = TempIndex;
                }
                else
                {
                    UpperIndex = TempIndex;
                }
                if (span <= 1)
                {
                    break;
                }
            }
            int upperValue = (int)array[UpperIndex];
            int lowerValue = (int)array[LowerIndex];

            int uDataRes;
            // For {10, 20, 30} and target 24 the bracket ends at 20 and 30. Half their gap is 5,
            // which is not more than 30 − 24 = 6, so 20 is returned; target 27 gives 30.
            if (Math.Abs((upperValue - lowerValue) / 2) <= Math.Abs(upperValue - targetNum))
                uDataRes = lowerValue;
            else
                uDataRes = upperValue;
            return uDataRes;

        }
        /// <summary>
        /// Copies each column that exists in both rows; columns only dr has keep their values.
        /// </summary>
        public static void MergeDataRow(ref DataRow dr, DataRow sourceRow)
        {
            foreach (DataColumn c in dr.Table.Columns)
            {
                if (sourceRow.Table.Columns.Contains(c.ColumnName))
                {
                    dr[c.ColumnName] = sourceRow[c.ColumnName];
                }
            }
        }
        /// <summary>
        /// The returned key is a new GUID. The loop only prunes DevFrameList keys that match no
        /// guid in ProjectDt.
        /// </summary>
        public static string BuiltNewKey()
        {
            string newkey = System.Guid.NewGuid().ToString();
            List<string> delkeylst = new List<string>();
            foreach (string key in TcpSend.DevFrameList.Keys)
            {
                if (CSysMess.ProjectDt != null)
                {
                    // Doubling single quotes keeps the key a single literal in the filter
                    // expression.
                    DataRow[] dr = CSysMess.ProjectDt.Select("guid='" + key.Replace("'", "''") + "'");
                    if (dr.Length != 0)
                        continue;
                    else
                    {
                        delkeylst.Add(key);
                        // Breaking at the first orphan prunes at most one entry per call while
                        // ProjectDt exists; without the table, every key is pruned.
                        break;
                    }

                }
                else
                    delkeylst.Add(key);
            }
            // Removal waits until enumeration of the keys has finished.
            foreach (string key in delkeylst)
            {
                TcpSend.DevFrameList.Remove(key);
            }

            return newkey;
        }

        /// <summary>
        /// An empty name gives an empty string; otherwise tbname is inserted into the statement as
        /// given.
        /// </summary>
        public static string ClearSql(string tbname)
        {
            string sql = "";
            if (tbname == "")
                return sql;
            sql = String.Format("delete from {0}", tbname); ;

            return sql;
        }
    }
}
