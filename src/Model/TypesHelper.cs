/*
 * Extension helpers used by the model: formatted line appending, validation of ServerType flag
 * combinations, and a short-circuiting any-match test over sequences.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Neurotec.ClusterConfigurator.Model
{
    public static class TypesHelper
    {
        public static StringBuilder AppendLine(this StringBuilder target, string format, params object[] args)
        {
            return target.AppendLine(string.Format(format, args));
        }

        /// <summary>
        /// Requires one of Primary, Secondary, Parallel or Accelerator; Primary, Secondary and
        /// Parallel exclude one another; Additional needs Accelerator; Secondary excludes
        /// Accelerator; Parallel, Additional and Accelerator together fail. Primary|Accelerator
        /// passes, Additional alone fails.
        /// </summary>
        public static bool IsValid(this ServerType target)
        {
            bool pri, sec, par, acc, add;

            pri = (target & ServerType.Primary) == ServerType.Primary;
            sec = (target & ServerType.Secondary) == ServerType.Secondary;
            par = (target & ServerType.Parallel) == ServerType.Parallel;
            acc = (target & ServerType.Accelerator) == ServerType.Accelerator;
            add = (target & ServerType.Additional) == ServerType.Additional;

            if ((sec && acc) || (par && add && acc) || (add && !acc))
                return false;

            if (pri && sec)
                return false;

            if (pri && par)
                return false;

            if (sec && par)
                return false;

            if (!pri && !sec && !par && !acc)
                return false;

            return true;
        }

        public static bool Exist<T>(this IEnumerable<T> target, Func<T, bool> predicate)
        {
            foreach (var item in target)
            {
                if (predicate(item))
                    return true;
            }
            return false;
        }
    }
}
