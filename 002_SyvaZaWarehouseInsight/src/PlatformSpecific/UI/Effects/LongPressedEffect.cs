/*
 * A RoutingEffect under the group-qualified name passed to base. At runtime Xamarin.Forms resolves
 * that name to the platform effect exported under it. It also declares two attached bindable
 * properties, Command and CommandParameter. With their static accessors, any view can carry a
 * command and its parameter next to the effect.
 */
using Xamarin.Forms;
using System.Windows.Input;
namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects
{
    public class LongPressedEffect : RoutingEffect
    {
        public LongPressedEffect() : base("SyvaZa.WarehouseInsight.LongPressedEffect")
        {
        }

        public void LongPress()
        {
        }

        /// <summary>
        /// Attached property with default null; a view with no command set returns null from
        /// GetCommand.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
   BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);

        /// <summary>
        /// Holds an arbitrary object, default null, stored per view like Command.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(BindableObject view)
        {
            return (object)view.GetValue(CommandParameterProperty);
        }

        public void SetCommandParameter(BindableObject view, object value)
        {
            view.SetValue(CommandParameterProperty, value);
        }

    }
}
