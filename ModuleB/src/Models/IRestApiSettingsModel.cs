/*
 * Subclasses RestApiSettingsModel unchanged; the settings form binds to this type.
 */
using LorraTia.Domain.Setting.Model;
using NavigationApp.Infrastructure;
using System.Windows;
using System.Windows.Controls;

namespace ModuleB.Models
{
    public class IRestApiSettingsModel: RestApiSettingsModel
    {
    }
}
