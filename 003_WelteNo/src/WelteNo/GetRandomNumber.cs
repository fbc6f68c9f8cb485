/*
 * Workflow action that returns a random integer between RangeMin and RangeMax, both ends included,
 * after rejecting a maximum below the minimum.
 */
using System;
using FenmeBex.Activities.Common;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{7A0A2102-23A5-4608-A3C8-7276E9568EF7}")]
    public class GetRandomNumber : DirectActionWF<GetRandomNumberInput, GetRandomNumberOutput>
    {
        public int RangeMin { get; protected set; }
        public int RangeMax { get; protected set; }

        #region Inputs
        public GetRandomNumber(GetRandomNumberInput input)
            : base(input)
        {
            RangeMin = input.RangeMin;
            RangeMax = input.RangeMax;
        }
        #endregion

        protected void ValidateArguments()
        {
            if (RangeMax < RangeMin)
                throw new ParameterException("RangeMax should be greater than RangeMin.");
        }

        protected override async Task<GetRandomNumberOutput> ActionBody()
        {
            ValidateArguments();
            Random rndm = new Random();
            WriteToLog("Random number has been generated.");

            // The span is computed as a long so a range from int.MinValue to int.MaxValue does not
            // overflow. For 1 to 6 the span is 6, and NextDouble scales to 0 up to 5.99.
            // Truncation gives 0 to 5, and adding 1 gives 1 to 6.
            return new GetRandomNumberOutput()
            {
                Succeded = true,
                OutputVariable = (int)(RangeMin + (long)(rndm.NextDouble() * ((long)RangeMax - RangeMin + 1)))
            };
        }
    }
}
