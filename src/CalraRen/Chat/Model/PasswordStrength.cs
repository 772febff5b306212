using System;
using System.Linq;

namespace CalraRen.Chat.Model
{
    /// <summary>
    /// Password strength from 0 to 100: points for length and for each kind of character used,
    /// less for runs of one character and for sequences such as "abc" or "123". ScoreColor goes
    /// from red (weak) to green (strong).
    /// </summary>
    public abstract class PasswordScore
    {
        private string value;

        public string Value
        {
            get => value;
            set
            {
                this.value = value;
                Score = Compute(value ?? "");
            }
        }

        public int Score { get; private set; }

        public ThemeColor ScoreColor => (Score / 100f).ProgressColor();

        protected virtual int MinimumLength => 8;

        private int Compute(string password)
        {
            if (password.Length == 0)
            {
                return 0;
            }
            var kinds = new Func<char, bool>[] {char.IsLower, char.IsUpper, char.IsDigit, c => !char.IsLetterOrDigit(c)}
                .Count(kind => password.Any(kind));
            var score = Math.Min(password.Length, 20) * 4 + (kinds - 1) * 10;

            for (var i = 2; i < password.Length; i++)
            {
                var a = password[i - 2];
                var b = password[i - 1];
                var c = password[i];
                if (a == b && b == c)
                {
                    score -= 5;
                }
                else if (b - a == 1 && c - b == 1 || a - b == 1 && b - c == 1)
                {
                    score -= 5;
                }
            }
            if (password.Length < MinimumLength)
            {
                score = Math.Min(score, 30);
            }
            return Math.Max(0, Math.Min(100, score));
        }
    }

    /// <summary>
    /// The strength meter of a new master password.
    /// </summary>
    public class EvdavanPassword : PasswordScore
    {
    }

    /// <summary>
    /// The strength meter of the sign-up form.
    /// </summary>
    public class SysaTro : PasswordScore
    {
    }
}
