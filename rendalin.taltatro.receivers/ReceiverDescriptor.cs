/*
 * An immutable-by-convention snapshot of a receiver's identity, capability limits and current
 * settings. It is taken once by FromReceiver from any IReceiver. Equality and hashing consider
 * only Id, so two snapshots of the same receiver taken at different times compare equal.
 */
using System;
using System.Collections.Generic;

namespace rendalin.taltatro.receivers
{
    /// <summary>
    /// Describes a receiver.
    /// </summary>
    public struct ReceiverDescriptor
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public double MaxRxFrequency { get; set; }
        public double MinRxFrequency { get; set; }
        public IEnumerable<Demodulator> SupportedDemodulators { get; set; }
        public double MaxDemodulatorBW { get; set; }
        public double MinDemodulatorBW { get; set; }
        public IEnumerable<AutomaticGainControlMode> SupportedAGCModes { get; set; }
        public double MaxSquelchLevel { get; set; }
        public double MinSquelchLevel { get; set; }
        public string Input { get; set; }
        public List<string> SupportedInputs { get; set; } 
        public ReceiverSettings Settings { get; set; }

        /// <summary>
        /// Throws ArgumentNullException for a null receiver. Otherwise each property is read once,
        /// so later changes to the receiver are not reflected in scalar fields. Settings comes from
        /// ReceiverSettings.FromReceiver on the same receiver.
        /// </summary>
        public static ReceiverDescriptor FromReceiver(IReceiver aReceiver)
        {
            if(aReceiver == null)
            {
                throw new ArgumentNullException("aReceiver");
            }
            return new ReceiverDescriptor
                {
                    Id = aReceiver.Id,
                    MaxDemodulatorBW = aReceiver.MaxDemodulatorBW,
                    MaxRxFrequency = aReceiver.MaxRxFrequency,
                    MaxSquelchLevel = aReceiver.MaxSquelchLevel,
                    MinDemodulatorBW = aReceiver.MinDemodulatorBW,
                    MinRxFrequency = aReceiver.MinRxFrequency,
                    MinSquelchLevel = aReceiver.MinSquelchLevel,
                    Name = aReceiver.Name,
                    Input = aReceiver.Input,
                    SupportedInputs = aReceiver.SupportedInputs,
                    SupportedAGCModes = aReceiver.SupportedAGCModes,
                    SupportedDemodulators = aReceiver.SupportedDemodulators,
                    Settings = ReceiverSettings.FromReceiver(aReceiver)
                };
        }

        #region PUBLIC OPERATORS

        /// <summary>
        /// A boxed ReceiverDescriptor is compared by Id alone. Anything else, including null, falls
        /// through to ValueType.Equals, which returns false for a different type or null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ReceiverDescriptor)
            {
                return this == (ReceiverDescriptor) obj;
            }
            return base.Equals(obj);
        }
        /// <summary>
        /// Consistent with ==, because descriptors with equal Ids get the same hash, and a null Id
        /// hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }
        /// <summary>
        /// Only Id is compared, by ordinal string equality. Descriptors with different limits or
        /// settings but the same Id are equal, and two null Ids are also equal.
        /// </summary>
        public static bool operator ==(ReceiverDescriptor aLhs, ReceiverDescriptor aRhs)
        {
            return aLhs.Id == aRhs.Id;
        }
        public static bool operator !=(ReceiverDescriptor aLhs, ReceiverDescriptor aRhs)
        {
            return !(aLhs == aRhs);
        }

        #endregion
    }
}
