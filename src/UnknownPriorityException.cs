/*
 * Exception carrying the ThreadSchedule value that was not recognized. Its message is formatted
 * from a decoded format string, a localized resource text and the value's ToString, and
 * GetPriority hands the stored value back.
 */
using System;
using InnerException = Language.Resource;


[Serializable]
internal sealed class UnknownPriorityException : InternalSubsystemException
{
    private ThreadSchedule state;


    public UnknownPriorityException(ThreadSchedule state)
        : base(string.Format(StringDecoder.DecodeString(-293778213), Language.Resource.EX_UnknownInternalPriorityExceptionMessage, state.ToString()))
    {
        this.state = state;
    }


    internal ThreadSchedule GetPriority()
    {
        return state;
    }
}
