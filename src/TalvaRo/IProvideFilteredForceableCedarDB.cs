using C7mMsgs;
using ZaltaDex;

namespace TalvaRo
{
    /// <summary>
    /// An extension of the ICedarDB interface that provides Cedar functions that retrieve a sub-set
    /// of Cedar data depending on configured preferences.  Unlike ProgramPreference, the preferences
    /// loaded for an IProvideFilteredForceableCedarDB object are not written back to the original preference object.
    /// </summary>
    public interface IProvideFilteredForceableCedarDB : ICedarDB
    {
        /// <summary>
        /// Read-only: the filtered preferences this object uses, which are not written back to the
        /// original preference object.
        /// </summary>
        IProgramPreferences Preferences { get; }
    }
}
