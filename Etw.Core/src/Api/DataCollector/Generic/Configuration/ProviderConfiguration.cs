using System;
using System.Collections.Generic;

namespace Etw.Core.Api.DataCollector.Generic.Configuration
{   
    /// <summary>
    /// Provides information needed to configure provider.
    /// </summary>
    public abstract class ProviderConfiguration : IEquatable<ProviderConfiguration>
    {
        /// <summary>
        /// Identity is ProviderId alone, so two configurations of different subclasses with the
        /// same id are equal through this overload.
        /// </summary>
        public bool Equals(ProviderConfiguration providerConfiguration)
        {
            if (providerConfiguration == null)
            {
                return false;
            }

            // Reference compare
            if (ReferenceEquals(this, providerConfiguration))
            {
                return true;
            }

            //Provider id compare
            if (ProviderId == providerConfiguration.ProviderId)
            {
                return true;
            }
            
            return false;
        }

        public override bool Equals(object providerConfiguration)
        {
            if (providerConfiguration == null)
            {
                return false;
            }

            if (ReferenceEquals(this, providerConfiguration))
            {
                return true;
            }

            // Unlike the typed overload, this one also requires the same runtime type, so a
            // manifest and a non-manifest configuration with one id differ here.
            if (providerConfiguration.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((ProviderConfiguration)providerConfiguration);
        }
        
        public override int GetHashCode()
        {
            // Hashes only ProviderId, which agrees with both Equals overloads.
            return ProviderId.GetHashCode();
        }

        public static bool operator ==(
            ProviderConfiguration firstProviderConfiguration,
            ProviderConfiguration secondProviderConfiguration)
        {
            // Static object.Equals returns true for two nulls and false for one null, then calls
            // the object overload, so the runtime type check applies to both operators.
            return Equals(firstProviderConfiguration, secondProviderConfiguration);
        }

        public static bool operator !=(
            ProviderConfiguration firstProviderConfiguration, 
            ProviderConfiguration secondProviderConfiguration)
        {
            return (!Equals(firstProviderConfiguration, secondProviderConfiguration));
        }

        /// <summary>
        /// The unique provider identifier that traces will be derived from.
        /// </summary>
        public Guid ProviderId { get; set; }

        /// <summary>
        /// Keywords to which the provider should listen.
        /// </summary>
        public ulong ProviderKeyWords { get; set; } = ulong.MaxValue;

        /// <summary>
        /// Events ids to ignore collecting.
        /// Integers need to be passed.
        /// For example: EventsToIgnore = new[] {1, 12}.
        /// </summary>
        public IEnumerable<int> EventsToIgnore { get; set; }

        /// <summary>
        /// Events to start collection.
        /// Default is null, which is mean all events will be collected.
        /// For example: EventIdsToEnable = new[] {1, 12}.
        /// </summary>
        public IEnumerable<int> EventIDsToEnable { get; set; }
    }
}
