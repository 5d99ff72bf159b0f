/*
 * Computes and checks the four-hex-digit checksum that ends each message. The bytes of the text up
 * to and including "AZ", encoded with App.Config.Enc, are summed and the sum is negated modulo
 * 65536.
 */
using System;


namespace Inventory.Db
{
    public static class CheckSum
    {
        public static string CheckSumAdd(string request)
        {
            int sum = 0;
            request += "AZ";
            var arr = App.Config.Enc.GetBytes(request);

            for (int i = 0; i < arr.Length; i++)
                sum += arr[i];

            // This is 65536 minus the sum: a sum of 291 gives 65245, "FEDD". A sum over 65536 goes
            // negative and X4 prints eight digits, e.g. -4464 as "FFFFEE90", so only the last
            // four, "EE90", are kept.
            sum = 65535 - sum + 1;
            string res = sum.ToString("X4");
            res = res.Substring(res.Length - 4, 4);

            return request + res;
        }

        public static bool IsCheckSumCorrect(string response)
        {
            try
            {
                // Only the first "AZ" counts. A response with fewer than four characters after it
                // throws into the catch and fails.
                int indexOfAz = response.IndexOf("AZ");
                if(indexOfAz < 0) return false;

                int sum = 0;
                string csum = response.Substring(indexOfAz + 2, 4);
                string word = response.Substring(0, indexOfAz + 2);

                var arr = App.Config.Enc.GetBytes(word);

                for (int i = 0; i < arr.Length; i++)
                    sum += arr[i];

                sum = 65535 - sum + 1;
                string res = sum.ToString("X4");
                

                if (res.Length > 4) res = res.Substring(res.Length - 4, 4);

                return (res == csum);
            }
            catch
            {
                return false;
            }
        }
    }
}
