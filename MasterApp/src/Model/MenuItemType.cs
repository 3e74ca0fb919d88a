/*
 * Names the three entries that MenuItems.GetMenuItems builds for the menu.
 */
namespace MasterApp.Model
{
    public enum MenuItemType
    {
        PlanosEquipa,
        Sobre,
        Preferencias
    }
}
