/*
 * Expires old passwords asynchronously and returns an integer count.
 */
using System.Threading.Tasks;

namespace Identity.Application.IServices
{
	public interface IPasswordExpiryService
	{
		Task<int> ExpireOldPasswordsAsync();
	}
}
