/*
 * Invalidates the sessions of the given users in one asynchronous call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Identity.Application.IServices
{
	public interface ISessionInvalidationService
	{
		Task InvalidateUsersAsync(List<string> userIds);
	}
}
