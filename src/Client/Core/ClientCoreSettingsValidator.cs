using Microsoft.Extensions.Options;

namespace SalesModule.Client.Core;


[OptionsValidator]
public partial class ClientCoreSettingsValidator : IValidateOptions<ClientCoreSettings>
{
}
