using System;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Aborts start-up; made from the exception that caused it.
    /// </summary>
    public class ErrException : Exception
    {
        public ErrException(Exception ex) : base(ex.Message, ex)
        {
        }
    }
}
