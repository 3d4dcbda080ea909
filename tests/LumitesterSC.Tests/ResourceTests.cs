using Xunit;

namespace LumitesterSC.Tests
{
    /// <summary>
    /// A cloud error reaches the user as the resource's text, not as its key.
    /// </summary>
    [Collection("Program")]
    public class ResourceTests
    {
        [Fact]
        public void WrongPasswordErrorIsTheResourceText()
        {
            // E00003 is what the cloud answers for a wrong password.
            string message = ApiManager.GetApiErrorMessage("E00003");

            Assert.Equal(Common.GetResource("WD_ERR_02"), message);
            Assert.NotEqual("WD_ERR_02", message);
            Assert.False(string.IsNullOrWhiteSpace(message));
        }
    }
}
