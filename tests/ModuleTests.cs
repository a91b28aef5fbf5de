/*
 * These tests cover the module support classes. They check the text of the two-exception handler
 * exception and how it survives a round trip through its serialization constructor. They check
 * that the uninitializer runs its unload handlers in reverse order of registration, and that the
 * helper class can be disposed twice.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using ModuleSupport;
using Xunit;

namespace TaldaDor.Tests
{
    /// <summary>
    /// The module support of the firmware wrapper.
    /// </summary>
    public class ModuleTests
    {
        [Fact]
        public void HandlerExceptionShowsBothExceptionsAndSurvivesSerialization()
        {
            var ex = new ModuleLoadExceptionHandlerException("load failed", new InvalidOperationException("primary"), new ArgumentException("nested"));
            string text = ex.ToString();
            // The text starts with a newline and the outer type and message. Each inner exception
            // follows, set off by start and end marker lines, the primary one first and the nested
            // one second.
            Assert.StartsWith("\nModuleSupport.ModuleLoadExceptionHandlerException: load failed\n--- Start of primary exception ---\nSystem.InvalidOperationException: primary\n--- End of primary exception ---\n\n--- Start of nested exception ---\nSystem.ArgumentException: nested", text);
            Assert.EndsWith("--- End of nested exception ---\n", text);

#pragma warning disable SYSLIB0050, SYSLIB0051
            var info = new SerializationInfo(typeof(ModuleLoadExceptionHandlerException), new FormatterConverter());
            var context = new StreamingContext(StreamingContextStates.All);
            ex.GetObjectData(info, context);
#pragma warning restore SYSLIB0050, SYSLIB0051
            // The deserializing constructor is not public, so it is found and invoked through
            // reflection with the filled SerializationInfo.
            var copy = (ModuleLoadExceptionHandlerException)typeof(ModuleLoadExceptionHandlerException)
                .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(SerializationInfo), typeof(StreamingContext) })
                .Invoke(new object[] { info, context });
            Assert.Equal("nested", copy.NestedException.Message);
            // The copy gives the same text as the original, so both inner exceptions and the
            // message come through serialization.
            Assert.Equal(text, copy.ToString());
        }

        [Fact]
        public void UninitializerRunsHandlersNewestFirst()
        {
            var order = new List<string>();
            // The uninitializer is a shared singleton, so handlers added here stay registered for
            // the rest of the test process.
            var uninitializer = ModuleUninitializer._ModuleUninitializer;
            uninitializer.AddHandler((s, e) => order.Add("first"));
            uninitializer.AddHandler((s, e) => order.Add("second"));
            // The unload handler is private and is called by reflection with a null sender, as if
            // the domain were unloading.
            typeof(ModuleUninitializer).GetMethod("SingletonDomainUnload", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(uninitializer, new object[] { null, EventArgs.Empty });
            Assert.Equal(new[] { "second", "first" }, order);
        }

        [Fact]
        public void HelperFreesItsNativeObjectOnceWhenDisposedTwice()
        {
            var helper = new CLI.HelperClass();
            helper.Dispose();
            // A second free of the native object would abort the process.
            helper.Dispose();
        }
    }
}
