/*
 * Defines the exception types and the unload hook used by module support code. The handler
 * subclass of ModuleLoadException also carries a nested exception, which it serializes and prints
 * next to the primary one. ModuleUninitializer is one process-wide stack of EventHandler
 * callbacks: AddHandler pushes under a shared lock, and on app domain unload or process exit every
 * pushed handler runs under that same lock.
 */
using System.Runtime.ExceptionServices;

namespace ModuleSupport
{
    [System.Serializable]
    internal class Exception : global::System.Exception
    {
        protected Exception(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
        public Exception(string message, global::System.Exception innerException) : base(message, innerException) {}
        public Exception(string message) : base(message) {}
    }

    [global::System.Serializable]
    internal class ModuleLoadException : global::System.Exception
    {
        public const string Nested =
  "A nested exception occurred after the primary exception that caused the C++ module " +
  "to fail to load.\n";
public ModuleLoadException(string message, global::System.Exception innerException)
  :
    base(message, innerException)
{
}

public ModuleLoadException(string message)
  :
    base(message)
{
}
        protected ModuleLoadException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
    }

    [global::System.Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// ToString fills the placeholders with the type, Message, the inner (primary) exception
        /// text and the nested exception text, each wrapped between start and end marker lines.
        /// </summary>
        private const string formatString =
  "\n" +
  "{0}: {1}\n" +
  "--- Start of primary exception ---\n" +
  "{2}\n" +
  "--- End of primary exception ---\n" +
  "\n" +
  "--- Start of nested exception ---\n" +
  "{3}\n" +
  "--- End of nested exception ---\n";
private global::System.Exception m_NestedException_;
public global::System.Exception NestedException
{
  get
  {
    return m_NestedException_;
  }
  set
  {
    m_NestedException_ = value;
  }
}
public ModuleLoadExceptionHandlerException(string message, global::System.Exception innerException, global::System.Exception nestedException)
  :
    base(message, innerException)
{
  this.NestedException = nestedException;
}

public override string ToString()
{
  // A missing inner or nested exception becomes an empty string, so its section prints with
  // nothing between the start and end markers.
  string primaryString = this.InnerException != null ? this.InnerException.ToString() : string.Empty;
  string nestedString = this.NestedException != null ? this.NestedException.ToString() : string.Empty;

  return
    string.Format
    (
      formatString,
      this.GetType(),
      this.Message ?? string.Empty,
      primaryString ?? string.Empty,
      nestedString ?? string.Empty
    );
}
[global::System.Security.SecurityCritical]
public override void GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
{
  base.GetObjectData(info, context);

  // Stored under the key NestedException, which the serialization constructor below reads back;
  // renaming the key on one side only would break deserialization.
  info.AddValue("NestedException", this.NestedException, typeof(global::System.Exception));
}
        protected ModuleLoadExceptionHandlerException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context) {
            this.NestedException = (global::System.Exception)info.GetValue("NestedException", typeof(global::System.Exception));
        }
    }

    /// <summary>
    /// Registry of cleanup callbacks whose single instance is created by the static constructor and
    /// reached through _ModuleUninitializer.
    /// </summary>
    internal class ModuleUninitializer : System.Collections.Stack
    {
        private static object s_lock_;
internal static ModuleUninitializer _ModuleUninitializer;
[global::System.Security.SecuritySafeCritical]
internal void AddHandler(System.EventHandler handler)
{
  bool t_lockTaken = false;
  System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
  try
  {
    System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
    // Monitor.Enter sets t_lockTaken only once the lock is held, so the finally block releases
    // only a lock that was actually acquired.
    System.Threading.Monitor.Enter(s_lock_, ref t_lockTaken);

    // Prepares the delegate ahead of time so that invoking it during unload or exit does not first
    // need compilation.
    System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);

    this.Push(handler);
  }
  finally
  {
    if (t_lockTaken)
    {
      System.Threading.Monitor.Exit(s_lock_);
    }
  }
}
[global::System.Security.SecurityCritical]
static ModuleUninitializer()
{
  // The lock must exist before the singleton is built, since AddHandler and the unload handler
  // both lock on it.
  s_lock_ = new object();

  _ModuleUninitializer = new ModuleUninitializer();
}
[global::System.Security.SecuritySafeCritical]
private ModuleUninitializer()
{
  System.EventHandler t_handler = SingletonDomainUnload;

  // Subscribes to both events, so the stored handlers run on whichever fires; if both fire, the
  // handlers run once for each.
  System.AppDomain.CurrentDomain.DomainUnload += t_handler;

  System.AppDomain.CurrentDomain.ProcessExit += t_handler;
}
[global::System.Security.SecurityCritical]
[System.Runtime.ConstrainedExecution.PrePrepareMethod]
private void SingletonDomainUnload(object source, System.EventArgs arguments)
{
  bool t_lockTaken = false;
  System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
  try
  {
    System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
    System.Threading.Monitor.Enter(s_lock_, ref t_lockTaken);

    // Enumerating the Stack yields the most recently pushed handler first, so handlers run in
    // reverse order of registration, with the lock held throughout.
    foreach (System.EventHandler handler in this)
    {
      handler(source, arguments);
    }
  }
  finally
  {
    if (t_lockTaken)
    {
      System.Threading.Monitor.Exit(s_lock_);
    }
  }
}
    }

    [global::System.Serializable]
    internal class OpenMPWithMultipleAppdomainsException : global::System.Exception
    {
        protected OpenMPWithMultipleAppdomainsException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
        public OpenMPWithMultipleAppdomainsException() {}
    }
}
