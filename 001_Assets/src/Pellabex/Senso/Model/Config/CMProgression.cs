/*
 * Maps an input number to an output using a curve picked by Type, with per-input overrides taken
 * from HardExceptions and HardValues.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMProgression
    {
        [DataMember] public string Id;
        [DataMember] public string Type;

        [DataMember] public float[] Factors;

        [DataMember] public int[] HardExceptions;
        [DataMember] public float[] HardValues;


        public void Init(ConfigModel configModel)
        {
        }

        /// <summary>
        /// Hard exceptions apply only to whole-number inputs and take priority over Type. With
        /// HardExceptions [3] and HardValues [50], input 3 gives 50, while 3.5 falls through to the
        /// curve. HardValues needs an entry at every index that can match. Linear with Factors [10,
        /// 2] and input 4 gives 18. Quadratic with [1, 0, 0.5] and input 4 gives 9. An unknown or
        /// null Type gives 0.
        /// </summary>
        public float Apply(float inputValue)
        {
            if (this.HardExceptions != null)
            {
                int hardValuesIndex = (inputValue == (int)inputValue) ? Array.IndexOf(this.HardExceptions, (int)inputValue) : -1;
                if (hardValuesIndex != -1)
                {
                    return this.HardValues[hardValuesIndex];
                }
            }
            switch (this.Type)
            {
                case "hard_values":
                {
                    if (this.Factors != null && this.Factors.Length > 0)
                    {
                        return this.Factors[0];
                    }
                    else return 0;
                }
                case "linear":
                {
                    return this.Factors[0] + (this.Factors[1] * inputValue);
                }
                case "quadratic":
                {
                    return this.Factors[0] + (this.Factors[1] * inputValue) + (this.Factors[2] * inputValue * inputValue);
                }
            }
            return 0;
        }
    }
}
