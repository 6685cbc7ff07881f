using System;
using System.Data;

namespace GalnoNex.Infrastructure.Interface
{
    public static class EvaluationService
    {
        /// <summary>
        /// Evaluates arithmetic text, for example "0.5*1000" gives 500.
        /// </summary>
        public static double EvalToDouble(string expression)
        {
            return Convert.ToDouble(new DataTable().Compute(expression, null));
        }
    }
}
