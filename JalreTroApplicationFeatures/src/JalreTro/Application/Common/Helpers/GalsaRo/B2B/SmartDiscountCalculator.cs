/*
 * Applies a chain of discounts written as text, such as "10%+5", to an input amount and exposes
 * the total discount and the resulting amount through properties. The constructor stores the
 * discount text and the input. Calculate or TryCalculate must then be called before AmountDiscount
 * and AmountOutput hold results, and both methods overwrite the private fields behind those
 * properties. Each returns null on success, or an error message when the text cannot be parsed; in
 * that case the discount is zero and the output equals the input.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace JalreTro.Application.Common.Helpers.GalsaRo.B2B
{
    public class SmartDiscountCalculator
    {
        private string FDiscountType;
        private decimal FAmountInput;
        private decimal FAmountDiscount;
        private decimal FAmountOutput;

        public string DiscountType { get { return FDiscountType; } set { FDiscountType = value; } }
        public decimal AmountInput { get { return FAmountInput; } set { FAmountInput = value; } }
        public decimal AmountDiscount { get { return FAmountDiscount; } set { FAmountDiscount = value; } }
        public decimal AmountOutput { get { return FAmountOutput; } set { FAmountOutput = value; } }

        public SmartDiscountCalculator(string DiscType, decimal AmtInput)
        {
            FDiscountType = DiscType;
            FAmountInput = AmtInput;
            FAmountDiscount = 0;
            FAmountOutput = 0;
        }

        public async Task<string> Calculate()
        {
            if (string.IsNullOrEmpty(FDiscountType))
            {
                FDiscountType = string.Empty;
            }

            FDiscountType = FDiscountType.Trim();
            try
            {
                // Plus and slash both separate discount steps, and an empty segment, as in
                // "10++5", fails Convert.ToDecimal and lands in the catch.
                string[] sDiscount = FDiscountType.Split(new char[] { '+', '/' });
                FAmountDiscount = 0;
                FAmountOutput = FAmountInput;

                if (!string.IsNullOrEmpty(FDiscountType) && sDiscount.Length > 0)
                {
                    foreach (string s in sDiscount)
                    {
                        decimal fcalcDiscount;

                        if (s.Contains("%"))
                        {
                            // Percent steps apply to the running amount, so they compound:
                            // "10%+10%" on 100 takes 10, then 9, for a total discount of 19.
                            fcalcDiscount = FAmountOutput * Convert.ToDecimal(s.Replace("%", "")) / 100;
                        }
                        else
                        {
                            fcalcDiscount = Convert.ToDecimal(s);
                        }

                        FAmountDiscount = FAmountDiscount + fcalcDiscount;
                        FAmountOutput -= fcalcDiscount;
                    }
                }

                FAmountDiscount = Math.Round(FAmountDiscount, 2, MidpointRounding.AwayFromZero);
                // Output is recomputed from the rounded discount so the two always sum to the
                // input: "33.333%" on 10 gives 3.3333, which rounds to 3.33 and leaves an output
                // of 6.67.
                FAmountOutput = FAmountInput - FAmountDiscount;

                return null;
            }
            catch (Exception)
            {
                // Resets the results so a failed parse keeps no partial discount from steps
                // already applied.
                FAmountDiscount = 0;
                FAmountOutput = FAmountInput;

                return "Invalid discount input, input must only consist of number, + or %.";
            }
        }

        public async Task<string> TryCalculate()
        {
            // Follows the same steps as Calculate, but handles null by coalescing instead of an
            // explicit check.
            FDiscountType = (FDiscountType ?? string.Empty).Trim();
            try
            {
                string[] sDiscount = FDiscountType.Split(new char[] { '+', '/' });
                FAmountDiscount = 0;
                FAmountOutput = FAmountInput;

                if (!string.IsNullOrEmpty(FDiscountType) && sDiscount.Length > 0)
                {
                    foreach (string s in sDiscount)
                    {
                        decimal fcalcDiscount;

                        if (s.Contains("%"))
                        {
                            fcalcDiscount = FAmountOutput * Convert.ToDecimal(s.Replace("%", "")) / 100;
                        }
                        else
                        {
                            fcalcDiscount = Convert.ToDecimal(s);
                        }

                        FAmountDiscount = FAmountDiscount + fcalcDiscount;
                        FAmountOutput -= fcalcDiscount;
                    }
                }

                FAmountDiscount = Math.Round(FAmountDiscount, 2, MidpointRounding.AwayFromZero);
                FAmountOutput = FAmountInput - FAmountDiscount;

                return null;
            }
            catch (Exception)
            {
                FAmountDiscount = 0;
                FAmountOutput = FAmountInput;

                return "Invalid discount input, input must only consist of number, + or %.";
            }
        }
    }
}
