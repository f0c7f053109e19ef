/*
 * An abstract extender component that lets the designer switch custom child layout on or off for
 * each container through an Enabled property. Per-container settings live in a Hashtable and are
 * created lazily by GetContainerProperties through the overridable CreateContainerProperties, so a
 * subclass can store extra values by returning its own ContainerProperties type. Turning Enabled
 * on hooks the container's Layout event once and forces a layout. Each later Layout event is
 * passed to the subclass's OnLayout only while the flag is still set. Binding also hooks
 * ControlAdded and ControlRemoved and offers each child to the OnBindControl hook, and Dispose
 * undoes every hook that is still live.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace SelneNia.UI.Controls.LayoutEngine
{
	/// <summary>
	/// Provides a mechanism for establishing a 'LayoutEngine'
	/// environment, where a developer can create custom control
	/// layouts during the <code>PerformLayout()</code> cycle
	/// of a parent control.
	/// </summary>
	/// <remarks>
	/// A LayoutEngine is added to the 'Components' collection
	/// of a hosting container (typically, a form) within the
	/// Designer interface. This establishes a cooperative
	/// between parent and child controls within a form to
	/// allow for custom layout strategies.
	///
	/// Provides for the addition of a Layout Container property,
	/// <code>LayoutEngine.SetEnabled(Control, boolean)</code>.
	/// Through this function, any given control can be 'registered'
	/// with the LayoutEngine construct.
	/// </remarks>
	[ProvideProperty("Enabled", typeof(Control))]
	public abstract class LayoutEngine : Component, IExtenderProvider
	{
		/// <summary>
		/// Chains to the container constructor with null, so the engine is not added to any
		/// container.
		/// </summary>
		protected LayoutEngine() : this(null) { }

		/// <summary>
		/// By extending the 'IExtenderProvider' interface, we can register
		/// an 'Enabled' property on every derived class. This will then
		/// appear in the 'Layout Container' category of the Designer.
		/// </summary>
		bool IExtenderProvider.CanExtend(object target)
		{
			// The designer asks about every component; anything that is not a Control never gets
			// the Enabled property.
			Control ctrl = target as Control;
			return ctrl != null && CanExtendControl(ctrl);
		}

		/// <summary>
		/// Allows us to potentially use the 'Enabled' property within
		/// one of our derived layout engines. This function is
		/// overridable in case some further control is desired.
		/// </summary>
		protected virtual bool CanExtendControl(Control control)
		{
			// By default every control is offered the property; a subclass narrows this by
			// overriding.
			return true;
		}

		/// <summary>
		/// Returns the enabled behaviour for the given control.
		/// </summary>
		/// <remarks>
		/// When enabled, the designated control allows
		/// our LayoutEngine derived class to step in,
		/// potentially re-shaping the layout of the desired
		/// control based on any number of rules.
		/// </remarks>
		[Description("When enabled, custom layout will be performed to the children of this container.")]
		[Category("Layout Container")]
		[DefaultValue(false)]
		public bool GetEnabled(Control container)
		{
			// Reading the value for a control that was never set creates and stores a default
			// entry, whose Enabled is false.
			return ((ContainerProperties)GetContainerProperties(container)).Enabled;
		}

		/// <summary>
		/// Set the Enabled behaviour for the given control.
		/// </summary>
		/// <remarks>
		/// When enabled, the designated control allows
		/// our LayoutEngine derived class to step in,
		/// potentially re-shaping the layout of the desired
		/// control based on any number of rules.
		/// </remarks>
		public void SetEnabled(Control container, bool value)
		{
			((ContainerProperties)GetContainerProperties(container)).Enabled = value;
			// Setting true binds the Layout handler, then calls PerformLayout so the custom
			// arrangement is applied at once.
			if (value)
			{
				BindContainerLayout(container);
				container.PerformLayout();
			}
			else
				UnbindContainerLayout(container);
		}
		private void BindContainerLayout(Control container)
		{
			// listeningTo is used as a set keyed by container, with null values; the Contains
			// check keeps the Layout handler from being attached twice when Enabled is set to true
			// repeatedly.
			if (container != null && !listeningTo.Contains(container))
			{
				listeningTo[container] = null;
				container.Layout += new LayoutEventHandler(OnContainerLayout);
				OnBindContainer(container);
			}
		}

		private void BindControl(Control control)
		{
			OnBindControl(control);
		}

		private void ControlsAddedToContainer(object sender, ControlEventArgs e)
		{
			BindControl(e.Control);
		}

		private void ControlsRemovedFromContainer(object sender, ControlEventArgs e)
		{
			UnbindControl(e.Control);
		}

		/// <summary><para>Creates the container properties.</para></summary>
		/// <returns><para>The <see cref='LayoutEngine.ContainerProperties'/> which were created.</para></returns>
		/// <param name='container'><para>The container to create the properties for.</para></param>
		protected virtual ContainerProperties CreateContainerProperties(Control container)
		{
			// The base entry holds only the Enabled flag; GetEnabled and SetEnabled cast to
			// ContainerProperties, so an override must return this type or a subclass of it.
			return new ContainerProperties();
		}

		/// <summary><para>Creates the item properties.</para></summary>
		/// <returns><para>The created <see cref='LayoutEngine.ItemProperties'/>.</para></returns>
		/// <param name='control'><para>The control to create the properties for.</para></param>
		protected virtual ItemProperties CreateItemProperties(Control control)
		{
			return new ItemProperties();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unhooks every container that is still bound, letting the subclass release its
				// own handlers first through OnUnbindContainer.
				foreach (Control container in listeningTo.Keys)
				{
					OnUnbindContainer(container);
					// A new delegate for the same method and target compares equal, so this
					// removes the handler added in BindContainerLayout.
					container.Layout -= new LayoutEventHandler(OnContainerLayout);
				}

				// Clearing after the loop avoids changing the Hashtable while its keys are being
				// enumerated.
				listeningTo.Clear();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the container properties that correspond to the
		/// specified control.
		/// </summary>
		/// <param name='container'><para>The control to get the <see cref='LayoutEngine.ContainerProperties'/> for.</para></param>
		/// <returns><para>The <see cref='LayoutEngine.ContainerProperties'/>.</para></returns>
		protected object GetContainerProperties(Control container)
		{
			// A Hashtable indexer returns null for a missing key, which triggers the lazy creation
			// below; the entry then stays for the life of the engine.
			object properties = containerProperties[container];
			if (properties == null)
			{
				properties = CreateContainerProperties(container);
				containerProperties[container] = properties;
			}
			return properties;
		}

		/// <summary>
		/// Gets the item properties that correspond to the specified control.
		/// </summary>
		/// <param name='control'><para>The <see cref='Control'/> to create the <see cref='LayoutEngine.ItemProperties'/> for.</para></param>
		/// <returns><para>The <see cref='LayoutEngine.ItemProperties'/>.</para></returns>
		protected object GetItemProperties(Control control)
		{
			object properties = itemProperties[control];
			if (properties == null)
			{
				properties = CreateItemProperties(control);
				itemProperties[control] = properties;
			}
			return properties;
		}

		/// <summary>
		/// Override to callback to bind to any container-level events that are desired.
		/// </summary>
		/// <param name='container'><para>The <see cref='Control'/> to bind to.</para></param>
		protected virtual void OnBindContainer(Control container)
		{
			container.ControlAdded += new ControlEventHandler(ControlsAddedToContainer);
			container.ControlRemoved += new ControlEventHandler(ControlsRemovedFromContainer);

			// Existing children are bound right away, since ControlAdded only reports controls
			// added after this point.
			foreach (Control control in container.Controls)
				BindControl(control);
		}

		/// <summary>
		/// Override to bind to any item-level events that are desired.
		/// </summary>
		/// <param name='control'><para>The <see cref='Control'/> to bind to.</para></param>
		protected virtual void OnBindControl(Control control) { }

		private void OnContainerLayout(object sender, LayoutEventArgs e)
		{
			// Layout events are forwarded only while the Enabled flag of the sending container is
			// true.
			if (((ContainerProperties)GetContainerProperties((Control)sender)).Enabled)
				OnLayout(sender, e);
		}

		/// <summary>
		/// Subclasses position the children of the container passed as sender; this runs on every
		/// Layout event of an enabled container.
		/// </summary>
		protected abstract void OnLayout(object sender, LayoutEventArgs e);

		/// <summary>
		/// Override to unbind any container-level events from the hooked up event handler.
		/// </summary>
		protected virtual void OnUnbindContainer(Control container)
		{
			// Mirrors OnBindContainer; the base class keeps no per-child state, so unbinding a
			// child only calls the OnUnbindControl hook.
			container.ControlAdded -= new ControlEventHandler(ControlsAddedToContainer);
			container.ControlRemoved -= new ControlEventHandler(ControlsRemovedFromContainer);

			foreach (Control control in container.Controls)
				UnbindControl(control);
		}

		/// <summary>
		/// Override to unbind any item-level events from the hooked up handler.
		/// </summary>
		protected virtual void OnUnbindControl(Control control) { }

		private void UnbindContainerLayout(Control container)
		{
			// Does nothing for a container that was never bound, so setting Enabled to false on a
			// fresh control only records the flag.
			if (container != null && listeningTo.Contains(container))
			{
				OnUnbindContainer(container);
				listeningTo.Remove(container);
				container.Layout -= new LayoutEventHandler(OnContainerLayout);
			}
		}

		private void UnbindControl(Control control)
		{
			OnUnbindControl(control);
		}

		/// <summary>
		/// Enumerates the set of all controls to which our derived
		/// environment is applied.
		/// </summary>
		/// <remarks>
		/// Helps our derived environment perform any bookkeeping or bulk
		/// property setting required during initial creation (outside of
		/// the Designer/InitializeComponent process).
		/// </remarks>
		protected IEnumerable ContainerControls
		{
			get
			{
				// Includes every control whose properties were ever read or written, not only the
				// containers that are currently enabled.
				return containerProperties.Keys;
			}
		}

		/// <summary>
		/// Enumerates the set of all controls to which our derived
		/// environment is applied.
		/// </summary>
		/// <remarks>
		/// Helps our derived environment perform any bookkeeping or bulk
		/// property setting required during initial creation (outside of
		/// the Designer/InitializeComponent process).
		/// </remarks>
		protected IEnumerable ItemControls
		{
			get
			{
				// Holds the controls for which GetItemProperties was called, each entry created
				// through CreateItemProperties.
				return itemProperties.Keys;
			}
		}

		/// <summary>
		/// Base class for all 'ContainerProperties' objects,
		/// used to define derived layout behaviour.
		/// For verification of proper LE setup, contains
		/// a required 'Enabled' flag.
		/// </summary>
		protected class ContainerProperties
		{
			private bool enabled;

			internal bool Enabled
			{
				get { return enabled; }
				set { enabled = value; }
			}
		}

		/// <summary>
		/// Placeholder for 'ItemProperties', used
		/// to define derived layout behaviour on
		/// a per-item basis.
		/// Currently unused.
		/// </summary>
		protected class ItemProperties { }

		/// <summary>
		/// Maintains all 'ContainerProperties'
		/// </summary>
		private readonly IDictionary containerProperties = new Hashtable();
		/// <summary>
		/// Maintains all 'ItemProperties', Currently Unused.
		/// </summary>
		private readonly IDictionary itemProperties = new Hashtable();
		/// <summary>
		/// Maintains a list of all controls underneath our direct control.
		/// </summary>
		private readonly IDictionary listeningTo = new Hashtable();
		/// <summary>
		/// When a container is given, the engine is added to it, so disposing the container also
		/// disposes the engine and unhooks its containers.
		/// </summary>
		protected LayoutEngine(IContainer container)
		{
			if (container != null)
				container.Add(this);
		}
	}
}
