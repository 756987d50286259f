using System;

namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// Marks an effect class with its effect id, its default duration in seconds (0 for an
    /// instant effect) and the ids of the effects it cannot run beside.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class EffectAttribute : Attribute
    {
        #region Properties

        public string ID { get; }
        public float DefaultDuration { get; }
        public string[] Conflicts { get; }

        #endregion
        #region Constructors

        public EffectAttribute(string id, float defaultDuration = 0.0f, params string[] conflicts)
        {
            ID = id;
            DefaultDuration = defaultDuration;
            Conflicts = conflicts;
        }

        #endregion
    }
}
