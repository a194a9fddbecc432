using System.Threading.Tasks;
using LorraZo.Models;

namespace LorraZo.Services
{
    /// <summary>
    /// Sign in with Apple (iOS only; Android registers no implementation).
    /// </summary>
    public interface IAppleSignInService
    {
        bool IsAvailable { get; }
        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        Task<AppleAccount> SignInAsync();
        Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);
    }
}
