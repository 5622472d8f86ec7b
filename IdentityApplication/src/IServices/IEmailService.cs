/*
 * Sends one email with a subject and body to an address, with optional cancellation.
 */
using System.Threading.Tasks;
using System.Threading;

namespace Identity.Application.IServices
{
	public interface IEmailService
	{
		Task SendAsync(string toAddress, string subject, string body, CancellationToken ct = default(CancellationToken));
	}
}
