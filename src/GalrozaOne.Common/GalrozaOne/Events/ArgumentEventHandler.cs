/*
 * Event delegate passing a typed item instead of EventArgs; TItem is contravariant.
 */
namespace GalrozaOne.Events;

public delegate void ArgumentEventHandler<in TItem>(object sender, TItem item);
