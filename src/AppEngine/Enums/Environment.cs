/*
 * Lists the deployment environments a configuration can target.
 */
namespace AppEngine.Enums;

public enum Environment
{
    Develop,
    Development,
    Production
}
