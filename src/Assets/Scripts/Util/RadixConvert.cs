using System;

/// <summary>
/// n進数 (2-36、数字 0-9 のあと a-z / A-Z) の文字列を数値に変換する
/// </summary>
public static class RadixConvert
{
    public static ulong ToUInt64(string value, int radix)
    {
        ulong ret = 0;
        foreach (char c in value)
        {
            int digit;
            if ('0' <= c && c <= '9')
            {
                digit = c - '0';
            }
            else if ('a' <= c && c <= 'z')
            {
                digit = c - 'a' + 10;
            }
            else if ('A' <= c && c <= 'Z')
            {
                digit = c - 'A' + 10;
            }
            else
            {
                digit = radix;
            }
            if (digit >= radix)
            {
                throw new FormatException(string.Format("Invalid digit '{0}' for radix {1}", c, radix));
            }
            ret = ret * (ulong)radix + (ulong)digit;
        }
        return ret;
    }
}
