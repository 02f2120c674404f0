/*
 * Loads the embedded library the way App.OnStartup does, then fetches it by full assembly name,
 * the form the AssemblyResolve handler receives. It also checks that a resource name with nothing
 * behind it throws.
 */
using RentaZo.Helpers;
using System;
using System.Reflection;
using Xunit;

namespace RentaZo.Tests
{
    public class EmbeddedAssemblyTests
    {
        [Fact]
        public void EmbeddedLibraryIsLoadedAndFoundByFullName()
        {
            EmbeddedAssembly.Load("RentaZo.RufusWrapper.dll", "RufusWrapper.dll");

            // The full display name is what the runtime hands to AssemblyResolve.
            Assembly library = EmbeddedAssembly.Get("RufusWrapper, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
            Assert.NotNull(library);
            Assert.NotNull(library.GetType("RentaZo.Helpers.RufusWrapper+RufusWrapperClass"));
            Assert.Throws<Exception>(() => EmbeddedAssembly.Load("RentaZo.Missing.dll", "Missing.dll"));
        }
    }
}
