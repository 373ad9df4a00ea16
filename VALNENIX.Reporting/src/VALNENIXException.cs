using System;
using System.Globalization;
using System.Security;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using VALNENIX.Reporting;


namespace VALNENIX.Reporting
{
    //Inherit from Exception
    // This is intended to be the base class for all Health Check based Exceptions.
    // Do not create VALNENIXException directly. The logging done here will get overwritten
    // in child classes that have constructors that allow for better logging
    [Serializable]
    public class VALNENIXException : Exception
    {
        /// <summary>
        /// Holds the Win32-style error code passed to the two constructors that take nLastError, or
        /// restored by the serialization constructor; it stays 0 for every other constructor.
        /// </summary>
        private int m_LastError;

        /// <summary>
        /// Read-only. The nLastError constructors set it and the serialization constructor restores it,
        /// so a value of 0 cannot tell "no code given" apart from a code of 0.
        /// </summary>
        public int LastError
        {
            get { return m_LastError; }
        }

        //
        // For general HealthCheck exceptions, use a constructor that takes
        // these three arguments.
        //

        public VALNENIXException() 
        { 
        }

        /// <summary>
        /// Every constructor that takes a message also writes an error trace through VALNENIXLogger, so
        /// creating one of these exceptions has a logging side effect even if it is never thrown.
        /// </summary>
        public VALNENIXException(string message): base(message)
        {
            VALNENIXLogger.Error( "Logging Exception = " + message );
        }

        public VALNENIXException(string message, Exception inner): base(message, inner)
        {
            VALNENIXLogger.Error( "Logging Exception = " + message );
        }

        /// <summary>
        /// The code is appended to the message using the current culture. For example, ("Open
        /// failed", 5) gives "Open failed Last Error = 5.". The trace gets the bare message as well
        /// as the combined text.
        /// </summary>
        public VALNENIXException(string message, int nLastError): base(message + " Last Error = " + nLastError.ToString(CultureInfo.CurrentCulture) + ".")
        {
            VALNENIXLogger.Error("Logging Exception = " + message);
            VALNENIXLogger.Error("Last Error Exception = " + message + " Last Error = " + nLastError.ToString(CultureInfo.CurrentCulture) + ".");
            m_LastError = nLastError;
        }

        /// <summary>
        /// Same message format and tracing as the constructor above, but the inner exception is
        /// kept for the chain.
        /// </summary>
        public VALNENIXException(string message, Exception inner, int nLastError) : base(message + " Last Error = " + nLastError.ToString(CultureInfo.CurrentCulture) + ".", inner)
        {
            VALNENIXLogger.Error("Logging Exception = " + message);
            VALNENIXLogger.Error("Last Error Exception = " + message + " Last Error = " + nLastError.ToString(CultureInfo.CurrentCulture) + ".");
            m_LastError = nLastError;
        }

        // This constructor is needed for serialization. 
        protected VALNENIXException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
            m_LastError = info.GetInt32("LastError");

        }

        /// <summary>
        /// Writing the serialized form needs serialization-formatter permission. LastError is
        /// stored under the "LastError" key.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand,SerializationFormatter=true)]
        override
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A null info skips the extra value, and the base call then handles the null itself.
            if (info != null)
            {
                info.AddValue("LastError", m_LastError);
            }
            // The base data must still be written so that Message and InnerException survive
            // serialization.
            base.GetObjectData(info, context);
        }
    }

    //
    // Implement Test Exceptions
    //
    [Serializable]
    public class VALNENIXTestException : VALNENIXException
    {
        /// <summary>
        /// Test exceptions add no state of their own. Each constructor passes straight to
        /// VALNENIXException, so the same tracing happens.
        /// </summary>
        public VALNENIXTestException()
        {
        }

        public VALNENIXTestException(string message)
            : base(message)
        {
        }

        public VALNENIXTestException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public VALNENIXTestException(string message, int nLastError)
            : base(message, nLastError)
        {
        }

        public VALNENIXTestException(string message, Exception inner, int nLastError)
            : base(message, inner, nLastError)
        {
        }

        // This constructor is needed for serialization. 
        protected VALNENIXTestException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    //
    // Implement Action Exception(s)
    //
    [Serializable]
    public class VALNENIXActionException : VALNENIXException
    {
        
        /// <summary>
        /// Action exceptions mirror VALNENIXException exactly. Only the type tells them apart, which
        /// lets callers catch action failures separately from test failures.
        /// </summary>
        public VALNENIXActionException() : base()
        {
        }

        public VALNENIXActionException(string message) : base(message)
        {
        }

        public VALNENIXActionException(string message, Exception inner) : base(message, inner)
        {
        }

        public VALNENIXActionException(string message, int nLastError) : base(message, nLastError)
        {
        }

        public VALNENIXActionException(string message, Exception inner, int nLastError) : base(message, inner, nLastError)
        {
        }


        // This constructor is needed for serialization. 
        protected VALNENIXActionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
