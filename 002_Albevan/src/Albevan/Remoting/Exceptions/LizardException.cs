/*
 * An exception type that carries only a message, passed to the base Exception.
 */
using System;

namespace Albevan.Remoting.Exceptions {
    public class LizardException : Exception {

        public LizardException(string message) : base(message) { }
    }
}
