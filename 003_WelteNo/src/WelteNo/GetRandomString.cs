/*
 * Workflow action that builds a string of Length characters, each picked at random from the
 * allowed Characters. Validation limits Length to 1 through 15000. It substitutes a built-in set
 * of lowercase letters and digits when Characters is empty, and caps the allowed set at 15000
 * characters.
 */
using System;
using System.Linq;
using System.Text;
using FenmeBex.Activities.Common;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{FFF4C7E3-B789-40CB-9066-65EAF75C6B4D}")]
    public class GetRandomString : DirectActionWF<GetRandomStringInput, GetRandomStringOutput>
    {
        public string Characters { get; protected set; }
        public int Length { get; protected set; }

        #region Inputs
        public GetRandomString(GetRandomStringInput input)
            : base(input)
        {
            Characters = input.Characters;
            Length = input.Length;
        }
        #endregion

        protected void ValidateArguments()
        {
            if (Length <= 0)
                throw new ParameterException("Length of the string to be generated should be greater than zero.");
            if (Length > 15000)
                throw new ParameterException(string.Format("Length of the string to be generated should not be greater than {0} characters.", 15000));
            if (string.IsNullOrEmpty(Characters))
                Characters = "qwertyuiopasdfghjklzxcvbnm1234567890";
            if (Characters.Length > 15000)
                throw new ParameterException(string.Format("Allowed characters string should contain no more {0} characters.", 15000));
        }

        protected override async Task<GetRandomStringOutput> ActionBody()
        {
            ValidateArguments();

            // Duplicates are removed so every distinct character is equally likely. With "aab",
            // "a" and "b" each have a one-in-two chance, not two-in-three and one-in-three.
            char[] allow_chars = Characters.Distinct().ToArray();

            StringBuilder sb = new StringBuilder(Length);
            Random rndm = new Random();

            for (int i = 0; i < Length; i++)
            {
                // Next(n) returns 0 up to n - 1, so every index into allow_chars is valid.
                sb.Append(allow_chars[rndm.Next(allow_chars.Length)]);
            }
            WriteToLog("Random string has been generated.");
            return new GetRandomStringOutput()
            {
                Succeded = true,
                OutputVariable = sb.ToString()
            };
        }
    }
}
