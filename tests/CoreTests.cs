/*
 * Checks that the core constructor rejects an empty or null key, application name, version or
 * server address, each with its own exception type, and that opening without an exception fails.
 */
using System;
using Xunit;

// The core, the report and the sent tree are static, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExceptionTrackerDialog.Tests
{
    public class CoreTests
    {
        [Fact]
        public void SetupWithAnEmptySettingOrOpeningWithoutExceptionThrows()
        {
            Assert.Throws<InvalidApiKeyException>(() => new ExceptionTrackerDialogCore("", "App", "1.0", "Dev", "http://127.0.0.1:1"));
            Assert.Throws<InvalidApplicationNameException>(() => new ExceptionTrackerDialogCore("key", null, "1.0", "Dev", "http://127.0.0.1:1"));
            Assert.Throws<InvalidApplicationVersionException>(() => new ExceptionTrackerDialogCore("key", "App", "", "Dev", "http://127.0.0.1:1"));
            Assert.Throws<InvalidServerAddressException>(() => new ExceptionTrackerDialogCore("key", "App", "1.0", "Dev", ""));
            // An empty fourth setting is accepted here. The throw comes from passing a null
            // exception, which matches the dialog constructor's check on core.Exception.
            Assert.Throws<DialogInitializationFailedException>(() => new ExceptionTrackerDialogCore("key", "App", "1.0", "", "http://127.0.0.1:1").ShowDialog(null));
        }
    }
}
