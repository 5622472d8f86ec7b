/*
 * Runs start-up work and then a background job for the host. StartAsync uses one scope to create
 * the schema, seed the configuration rows and load them into the configuration provider, so
 * settings are in place before anything reads them. It then starts the expiry loop without
 * awaiting it. The loop and StopAsync share _stopping and _expiryLoop: cancelling the token ends
 * the wait between runs, and StopAsync awaits the loop, so a run already in progress finishes
 * first.
 */
using Identity.Application.IServices;
using Identity.Infrastructure.Context;
using Identity.Infrastructure.IRepository.IRepository;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Identity.Application.Services
{
    /// <summary>
    /// Before requests are served: creates the schema, seeds the AppConfigurations defaults and
    /// loads the configuration provider. Then expires old passwords, at once and every hour.
    /// </summary>
    internal class HostedService : IHostedService
    {
        private static readonly TimeSpan ExpiryPeriod = TimeSpan.FromHours(1);
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly ILogger<HostedService> _logger;
        private readonly CancellationTokenSource _stopping = new();
        private Task? _expiryLoop;

        public HostedService(IServiceScopeFactory scopeFactory, ILogger<HostedService> logger)
        {
            _scopeFactory = scopeFactory;
            _logger = logger;
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            using (var scope = _scopeFactory.CreateScope())
            {
                await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureCreatedAsync(cancellationToken);
                var repository = scope.ServiceProvider.GetRequiredService<IAppConfigurationRepository>();
                await AppConfigurationSeeder.SeedAsync(repository, message => _logger.LogInformation("{Message}", message));
                scope.ServiceProvider.GetRequiredService<IAppConfigurationProvider>().Load(await repository.GetAllAsync());
            }
            // Kept but not awaited, so host start-up does not wait on the loop; StopAsync awaits
            // it later.
            _expiryLoop = ExpirePasswordsPeriodically(_stopping.Token);
        }

        private async Task ExpirePasswordsPeriodically(CancellationToken stoppingToken)
        {
            using var timer = new PeriodicTimer(ExpiryPeriod);
            // The do-while makes the first run happen at once, before the first tick.
            do
            {
                // Catching every exception keeps one failed run from ending the loop; the next
                // tick tries again.
                try
                {
                    // A new scope per run means scoped services are not kept from one run to the
                    // next.
                    using var scope = _scopeFactory.CreateScope();
                    var expired = await scope.ServiceProvider.GetRequiredService<IPasswordExpiryService>().ExpireOldPasswordsAsync();
                    _logger.LogInformation("{Count} password(s) expired", expired);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Password expiry failed");
                }
            }
            while (await WaitForNextTick(timer, stoppingToken));
        }

        /// <summary>
        /// Turns cancellation into false, so the loop ends normally instead of faulting the task
        /// that StopAsync awaits.
        /// </summary>
        private static async Task<bool> WaitForNextTick(PeriodicTimer timer, CancellationToken stoppingToken)
        {
            try
            {
                return await timer.WaitForNextTickAsync(stoppingToken);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _stopping.Cancel();
            // Null when StartAsync failed before the loop was started.
            if (_expiryLoop != null)
                await _expiryLoop;
        }
    }
}
