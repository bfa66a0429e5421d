/*
 * Formats a byte array, or the low bytes of a string's characters, as a hex listing appended to a
 * lead text.
 */
using System.Text;

namespace SOLNOTEC.Support
{
    public static class SOLNOTECDump
    {
        public static string Hex(string lead, string data)
        {
            return Hex(lead, SOLNOTECCopy.StringToBytes(data));
        }

        public static string Hex(string lead, byte[] data)
        {
            if (lead == null)
                lead = string.Empty;
            // A null lead counts as empty. With no data, only the lead is returned.
            if (data == null || data.Length == 0)
                return lead;

            // Groups of 20 bytes. For example, 45 bytes make 3 groups, with a different separator
            // inserted before indexes 20 and 40 and a single space between the other neighbours.
            // The capacity is only an estimate.
            int lineCount = (data.Length + 20 - 1) / 20;
            StringBuilder sb = new StringBuilder(lead.Length + data.Length * 3 + lineCount * 2);
            sb.Append(lead);

            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0)
                {
                    if (i % 20 == 0)
                        sb.Append(aa.hm(-825088406));
                    else
                        sb.Append(' ');
                }

                sb.Append(data[i].ToString(aa.hm(-825006793)));
            }

            return sb.ToString();
        }
    }
}
