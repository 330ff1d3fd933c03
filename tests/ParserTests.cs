/*
 * Checks that ParseResponse copies SharedName into a new response, throws ArgumentNullException
 * for a null request, and throws ArgumentException when SharedName is unset.
 */
using SOLLEVO.WCF.IPC;
using System;
using Xunit;

namespace SOLLEVO.WCF.Tests
{
    public class ParserTests
    {
        [Fact]
        public void ParseResponse()
        {
            Assert.Equal("shared", new IPCRequest { SharedName = "shared" }.ParseResponse<IPCResponse>().SharedName);
            Assert.Throws<ArgumentNullException>(() => ((IPCRequest)null).ParseResponse<IPCResponse>());
            Assert.Throws<ArgumentException>(() => new IPCRequest().ParseResponse<IPCResponse>());
        }
    }
}
