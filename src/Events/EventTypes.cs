/*
 * Event kinds LoadMap, ShowDialog, OpenShop and SwitchTriggered, valued zero to three in that
 * order.
 */
using GaltaVik;
using GaltaVik.Events;

namespace GaltaVik.Events
{
    public enum EventTypes { LoadMap, ShowDialog, OpenShop, SwitchTriggered }
}
