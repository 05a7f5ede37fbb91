/*
 * Rates a password with a fixed chain of checks that returns the first one that fails. First come
 * length and character-class checks on the raw text. Then pattern checks run on a lower-cased
 * copy: repeats, code sequences, keyboard rows, repeated chunks, keyboard columns and a short list
 * of common words. Only a password that passes every check reaches NormalSecurity or HighSecurity.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace HAUtility.Encryption
{
    /// <summary>
    /// Password strength rules. The checks run in the order of PasswordStrength and the first one
    /// that applies wins; letters are compared without case.
    /// </summary>
    public class SecurityManager
    {
        public enum PasswordStrength
        {
            Blank,
            MaxLengthOver,
            LengthUnderEight,
            NoNumbers,
            NoLetters,
            LengthUnderTenAndNoSymbols,
            RepeatedValue,
            ConsecutiveValue,
            ConsecutiveKeboard,
            IterativePatterns,
            NeighboringKeys,
            ContainBadPassword,
            NormalSecurity,
            HighSecurity
        }

        /// <summary>
        /// Any password of 15 or more characters is rejected before any other rule is looked at, so
        /// only lengths 8 to 14 get past the next check.
        /// </summary>
        private const int MAX_LENGTH = 14;

        private static readonly string[] KEYBOARD_ROWS = { "1234567890", "qwertyuiop", "asdfghjkl", "zxcvbnm" };

        private static readonly string[] BAD_PASSWORDS = { "password", "admin", "qwerty", "letmein", "welcome", "login", "master", "iloveyou" };

        public static PasswordStrength CheckPasswordStrength(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return PasswordStrength.Blank;
            }
            if (password.Length > MAX_LENGTH)
            {
                return PasswordStrength.MaxLengthOver;
            }
            if (password.Length < 8)
            {
                return PasswordStrength.LengthUnderEight;
            }
            if (!password.Any(char.IsDigit))
            {
                return PasswordStrength.NoNumbers;
            }
            if (!password.Any(char.IsLetter))
            {
                return PasswordStrength.NoLetters;
            }

            // A symbol is any character that is neither a letter nor a digit, so a space or
            // punctuation counts.
            bool hasSymbol = password.Any(c => !char.IsLetterOrDigit(c));
            // For example, "abcd1234x" has nine characters and no symbol, so it stops here.
            if (password.Length < 10 && !hasSymbol)
            {
                return PasswordStrength.LengthUnderTenAndNoSymbols;
            }

            string lower = password.ToLowerInvariant();
            // Three identical characters in a row, such as "aaa" or "111".
            if (Regex.IsMatch(lower, @"(.)\1\1"))
            {
                return PasswordStrength.RepeatedValue;
            }
            if (HasSequence(lower))
            {
                return PasswordStrength.ConsecutiveValue;
            }
            if (HasThreeInLine(lower, KEYBOARD_ROWS))
            {
                return PasswordStrength.ConsecutiveKeboard;
            }
            // A run of two or more characters followed at once by the same run, such as "abab" or
            // "x9x9".
            if (Regex.IsMatch(lower, @"(.{2,})\1"))
            {
                return PasswordStrength.IterativePatterns;
            }
            if (HasThreeInLine(lower, KeyboardColumns()))
            {
                return PasswordStrength.NeighboringKeys;
            }
            if (BAD_PASSWORDS.Any(bad => lower.Contains(bad)))
            {
                return PasswordStrength.ContainBadPassword;
            }

            // Only one of length ten and above or a symbol can be missing here, since the earlier
            // check returned when both were missing. So HighSecurity needs both; an 8 or 9
            // character password with a symbol, or a 10 to 14 character one without, gets
            // NormalSecurity.
            return (password.Length >= 10 && hasSymbol) ? PasswordStrength.HighSecurity : PasswordStrength.NormalSecurity;
        }

        // Three characters whose codes rise or fall by one: "abc", "321".
        private static bool HasSequence(string str)
        {
            for (int i = 0; i + 2 < str.Length; i++)
            {
                // The difference of character codes, so digits and letters both count: in "cba"
                // the step is -1 twice.
                int step = str[i + 1] - str[i];
                if ((step == 1 || step == -1) && str[i + 2] - str[i + 1] == step)
                {
                    return true;
                }
            }
            return false;
        }

        // Three characters that stand next to each other in one of the lines, either way.
        private static bool HasThreeInLine(string str, string[] lines)
        {
            // Looks at every window of three characters. A string shorter than three never
            // matches, but passwords that reach this point have at least eight.
            for (int i = 0; i + 2 < str.Length; i++)
            {
                string part = str.Substring(i, 3);
                string reversed = new string(part.Reverse().ToArray());
                if (lines.Any(line => line.Contains(part) || line.Contains(reversed)))
                {
                    return true;
                }
            }
            return false;
        }

        // The keys that stand one above another: "1qaz", "2wsx", ... "0p".
        private static string[] KeyboardColumns()
        {
            // The rows hold 10, 10, 9 and 7 keys, so the columns are "1qaz" through "7ujm", then
            // "8ik", "9ol" and "0p". "0p" has only two keys and can never hold a window of three.
            // The columns are rebuilt on each call.
            return Enumerable.Range(0, KEYBOARD_ROWS[0].Length)
                .Select(col => new string(KEYBOARD_ROWS.Where(row => col < row.Length).Select(row => row[col]).ToArray()))
                .ToArray();
        }
    }
}
