/*
 * Checks that RestApi.Name drops a trailing Api: OrdersApi and Orders both give Orders, and Api
 * alone gives an empty name.
 */
using FreeTrial.Services.Rest;
using Xunit;

namespace FreeTrial.Tests
{
    public class OrdersApi : RestApi
    {
    }

    public class Api : RestApi
    {
    }

    public class Orders : RestApi
    {
    }

    public class RestApiTests
    {
        [Fact]
        public void NameDropsTrailingApi()
        {
            Assert.Equal("Orders", new OrdersApi().Name);
            Assert.Equal("", new Api().Name);
            Assert.Equal("Orders", new Orders().Name);
        }
    }
}
