/*
 * Base for STEP per-type statistics. The plus operator forwards to the left operand's Add, and
 * ConvertValuesToDictionary uses reflection to export each public property marked with DisplayName
 * as a string.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace CituInfra.Statistics.STEP
{
    public abstract class StepStatisticsBase
    {
        protected abstract StepStatisticsBase Add(StepStatisticsBase directionStatistics);

        /// <summary>
        /// With no override and no setter this reads false.
        /// </summary>
        public virtual bool IsPass { get; }

        /// <summary>
        /// Walks the runtime type's public properties, so subclass properties such as Ber are
        /// included and those without DisplayName, such as IsPass, are skipped; a repeated display
        /// name would make Add throw ArgumentException.
        /// </summary>
        public IDictionary<string, string> ConvertValuesToDictionary()
        {
            IDictionary<string, string> properties = new Dictionary<string, string>();
            var statisticProperties = GetType().GetProperties();

            foreach (var property in statisticProperties)
            {
                var displayNameAttribute = property.GetCustomAttribute<DisplayNameAttribute>();
                if (displayNameAttribute != null)
                {
                    var value = property.GetValue(this)?.ToString();
                    if (value != null)
                    {
                        properties.Add(displayNameAttribute.DisplayName, value);
                    }
                }
            }

            return properties;
        }


        public StepPacketsStatistics ToStepPacketStatistics()
        {
            // The cast throws InvalidCastException when this is another StepStatisticsBase
            // subtype.
            return (StepPacketsStatistics)this ?? throw new System.NullReferenceException();
        }

        /// <summary>
        /// Calls Add on a, so a null left operand throws NullReferenceException and the type of a
        /// decides how the two are combined.
        /// </summary>
        public static StepStatisticsBase operator +(StepStatisticsBase a, StepStatisticsBase b)
        {
            return a.Add(b);
        }
    }
}
