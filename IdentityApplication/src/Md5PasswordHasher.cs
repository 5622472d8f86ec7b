/*
 * Extends the Identity password hasher so a stored hash whose first byte is 0xF0 is checked
 * against the Base64 MD5 digest of the supplied password; new hashes and all other stored hashes
 * use the base scheme unchanged.
 */
using Microsoft.AspNetCore.Identity;
using System;
using System.Security.Cryptography;
using System.Text;

public class Md5PasswordHasher<TUser> : PasswordHasher<TUser> where TUser : class
{
    public override string HashPassword(TUser user, string password)
    {
        return base.HashPassword(user, password);
    }


    public override PasswordVerificationResult VerifyHashedPassword(TUser user, string hashedPassword, string providedPassword)
    {
        var hashedPasswordBytes = Convert.FromBase64String(hashedPassword);

        if (hashedPasswordBytes.Length == 0)
        {
            return PasswordVerificationResult.Failed;
        }
        else if (hashedPasswordBytes[0] == 0xF0)
        {
            // The base hasher reads the first byte as its format marker, so the tag is replaced
            // with 0x01 before verifying; only the decoded copy changes, not the stored string.
            hashedPasswordBytes[0] = 0x01;
            var hashedPasswordNew = Convert.ToBase64String(hashedPasswordBytes);
            var md5CurrentPasword = GetM5Hash(providedPassword);
            var result = base.VerifyHashedPassword(user, hashedPasswordNew, md5CurrentPasword);

            // Success becomes SuccessRehashNeeded so Identity can replace the tagged hash with one
            // from HashPassword.
            return result == PasswordVerificationResult.Success ? PasswordVerificationResult.SuccessRehashNeeded : result;
        }
        else
        {
            return base.VerifyHashedPassword(user, hashedPassword, providedPassword);
        }
    }

    public static string GetM5Hash(string input)
    {
        using (MD5 md5Hash = MD5.Create())
        {
            // Convert the input string to bytes and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Convert byte array to a string (Base64)
            return Convert.ToBase64String(data);
        }
    }
}
