/*
 * Awaitable callback for configuration changes; combined handlers return only the last Task.
 */
using System.Threading.Tasks;
using Seldevel.Controller;

namespace Events2;

public delegate Task ConfigurationChangedHandler(IConfigurationChangedArgs e);
