/*
 * Writes chars, strings and integers into a caller-owned char buffer. nb holds the running length,
 * and a '\0' is written after the last character each time. dest must have room for the new text
 * plus the terminator.
 */
using System;

public static class Format
{
    public static void Append(ref int nb, char[] dest, char c)
    {
        dest[nb] = c;
        ++nb;
        dest[nb] = '\0';
    }

    public static void Append(ref int nb, char[] dest, string pText)
    {
        for (int i = 0; i < pText.Length; ++i)
            dest[i + nb] = pText[i];
        nb += pText.Length;
        dest[nb] = '\0';
    }

    /// <summary>
    /// The sign comes first, then the padding, then the digits, filled right to left. For example,
    /// val -42 with length 4 and padding '0' gives "-0042". showSign puts a space before
    /// non-negative values.
    /// </summary>
    public static void AppendInt(ref int nb, char[] dest, int val, bool showSign = false, int length = 0, char padding = ' ')
    {
        if (val < 0)
            Append(ref nb, dest, '-');
        else if (showSign)
            Append(ref nb, dest, ' ');

        val = Math.Abs(val);
        // 0 counts as one digit; 999 gives floor(2.99...) + 1 = 3.
        int nbDigits = (val == 0) ? 1 : (int)Math.Floor(Math.Log10(val)) + 1;

        if (nbDigits < length)
        {
            for (int i = 0; i < length - nbDigits; ++i)
                Append(ref nb, dest, padding);
        }

        int j = 0;
        while (j < nbDigits)
        {
            dest[nb + nbDigits - (j + 1)] = (char)(val % 10 + '0');
            ++j;
            val /= 10;
        }
        nb = nb + nbDigits;
        dest[nb] = '\0';
    }
}
