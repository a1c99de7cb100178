/*
 * Hosts a plugin control inside a tab page. The plugin constructor docks the plugin to fill the
 * page and keeps the tab caption matched to the plugin's text. Before closing a tab, a caller uses
 * TabRemoving to let the plugin save pending changes, then TabRemoved to unregister it.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Plugins;

namespace Daltalix;

public class TabPagePlugin : TabPage
{
	private PluginBase hostedPlugin;

	private Container components;

	protected ResourceManager resourceManager;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public TabPagePlugin(IContainer container)
	{
		container.Add(this);
		InitializeComponent();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public TabPagePlugin()
	{
		InitializeComponent();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public TabPagePlugin(PluginBase plugin)
	{
		resourceManager = (ResourceManager)Loader.getLanguageResource();
		hostedPlugin = plugin;
		base.Text = plugin.Text;
		plugin.Dock = DockStyle.Fill;
		base.Controls.Add(plugin);
		// Only this constructor sets hostedPlugin, so pages built with the other constructors
		// return null from Plugin.
		plugin.TextChanged += OnPluginTextChanged;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnPluginTextChanged(object sender, EventArgs e)
	{
		base.Text = hostedPlugin.Text;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		components = new Container();
	}

	public override string Text
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// Reads pad the caption with a fixed run of spaces, while writes store the value
			// unpadded.
			return base.Text + "                                   ";
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			base.Text = value;
		}
	}

	public PluginBase Plugin => hostedPlugin;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual bool TabRemoving()
	{
		// Unlike TabRemoved, there is no null check here, so this requires a page built with a
		// plugin.
		return hostedPlugin.SaveMeasurementIfModified();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void TabRemoved()
	{
		if (hostedPlugin != null)
		{
			hostedPlugin.unregister();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void TabMouseDown()
	{
	}
}
