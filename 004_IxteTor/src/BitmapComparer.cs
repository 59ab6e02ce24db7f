using System.Drawing;
using System.Security.Cryptography;

namespace IxteTor
{
    /// <summary>
    /// Compare bitmaps to determine if they have the same image and are the 
    /// same size.
    /// </summary>
    public class BitmapComparer
    {
        /// <summary>
        /// Compare two bitmaps byte arrays to determine whether the same image and thus
        /// the possibility of the same bits; more of an assurance as it doesn't compare
        /// all the bits.
        /// </summary>
        /// <param name="bmp1">bitmap to compare</param>
        /// <param name="bmp2">bitmap to compare to</param>
        public static bool Compare(Image bmp1, Image bmp2)
        {
            // The same reference counts as equal, including both being null; if exactly one is
            // null the result is false.
            bool retVal = false;
            if (bmp1 == bmp2)
            {
                retVal = true;
            }
            else if (bmp1 != null && bmp2 != null)
            {
                ComparingImages.CompareResult compareResult 
                    = ComparingImages.Compare(bmp1, bmp2);
                retVal = (compareResult == ComparingImages.CompareResult.ciCompareOk);
            }
            return retVal;
        }
        /// <summary>
        /// Only the static Compare is used, so no instances are created.
        /// </summary>
        private BitmapComparer()
        {
        }
        private class ComparingImages
        {
            public enum CompareResult
            {
                ciCompareOk,
                ciPixelMismatch,
                ciSizeMismatch
            }
            public static CompareResult Compare(Image bmp1, Image bmp2)
            {
                CompareResult retVal = CompareResult.ciCompareOk; // assume the best
                // Images of different sizes return ciSizeMismatch without encoding either image.
                if (bmp1.Size != bmp2.Size) // no chance if they are different sizes
                {
                    retVal = CompareResult.ciSizeMismatch;
                }
                else
                {
                    ImageConverter converter = new ImageConverter();
                    byte[] bytes1 = new byte[1];
                    // ImageConverter yields the encoded image bytes, so the hash covers format and
                    // metadata as well as pixels. The same picture saved differently therefore
                    // compares as a mismatch.
                    bytes1 = (byte[])converter.ConvertTo(bmp1, bytes1.GetType());
                    byte[] bytes2 = new byte[1];
                    bytes2 = (byte[])converter.ConvertTo(bmp2, bytes2.GetType());
                    System.Security.Cryptography.SHA256Managed sha 
                        = new System.Security.Cryptography.SHA256Managed();
                    byte[] hash1 = sha.ComputeHash(bytes1);
                    byte[] hash2 = sha.ComputeHash(bytes2);
                    // retVal == 0 means it is still ciCompareOk, the first enum member, so the
                    // loop stops at the first differing byte. Both SHA-256 hashes are 32 bytes
                    // long.
                    for (int i = 0; i<hash1.Length && i<hash2.Length && retVal == 0; i++)
                    {
                        if (hash1[i] != hash2[i])
                        {
                            retVal = CompareResult.ciPixelMismatch;
                        }
                    }
                }
                return retVal;
            }
        }
    }
}
