/*
 * Hands each step of the alert's life to script functions run by ScriptEngine: start, stop,
 * trigger and test call OnStart, OnStop, OnTrigger and OnTest. Before each call the same globals
 * are set again, so the script sees the current name, collector, host, alert, server and alert
 * system, plus a template renderer and the action itself. Script errors go to
 * TriggerContextException, except in tests, where they propagate.
 */
using Jint;
using MetaUI;
using System;
using System.Dynamic;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using Newtonsoft.Json;
using Utils;

namespace Seldevel.Alerts.Actions
{
	using Seldevel.Server;
	public class ScriptedAlertAction : AlertAction
	{
		public ScriptedAlertAction() {
			// One engine per action instance, reused for every call; the type array passes
			// JsonSerializer to the engine.
			Engine = new ScriptEngine(null, new Type[]{ typeof(JsonSerializer) });
		}

		/// <summary>
		/// A free-form settings object; as an ExpandoObject it can hold any keys.
		/// </summary>
		[Setting()]
		public ExpandoObject Settings { get; set; }

		[MetaSettingIgnore()]
		public ScriptEngine Engine { get; private set; }

		public override string TypeID {
			get { return "script_alert"; }
		}

		public override string TypeName {
			get { return "Execute Script"; }
		}

		public override void PerformAction(CoreLib.StubScope state, bool didChange, ITraceEventArgs traceEventArgs) {
			try {
				// Set again on every call so the script sees the values current at that moment.
				Engine.SetValue("alert", this.Name);
				Engine.SetValue("collector", this.Collector);
				Engine.SetValue("host", this.Host);
				Engine.SetValue("self", this.Alert);
				Engine.SetValue("server", this.PingServer);
				Engine.SetValue("alertsystem", this.AlertSystem);
				// Lets the script render a template string with this action's template data.
				Engine.SetValue("templateRender", new Func<string, string>(template => this.RenderTemplate(template)));
				Engine.SetValue("action", this);

				// The trigger arguments are passed unchanged to the script's OnTrigger.
				Engine.Invoke("OnTrigger", state, didChange, traceEventArgs);
			} catch (Exception e) {
				this.TriggerContextException(e);
			}
		}

		public override string PerformTestAlert() {
			Engine.SetValue("alert", this.Name);
			Engine.SetValue("collector", this.Collector);
			Engine.SetValue("host", this.Host);
			Engine.SetValue("self", this.Alert);
			Engine.SetValue("server", this.PingServer);
			Engine.SetValue("alertsystem", this.AlertSystem);
			Engine.SetValue("templateRender", new Func<string, string>(template => this.RenderTemplate(template)));
			Engine.SetValue("action", this);

			// Not wrapped in a try, so script errors reach the caller; the script's return value
			// is converted with ToString to form the test result.
			return Engine.Invoke("OnTest", this.Alert, this.Collector, this.Host).ToString();
		}

		protected override void PerformStart() {
			try {
				Engine.SetValue("alert", this.Name);
				Engine.SetValue("collector", this.Collector);
				Engine.SetValue("host", this.Host);
				Engine.SetValue("self", this.Alert);
				Engine.SetValue("server", this.PingServer);
				Engine.SetValue("alertsystem", this.AlertSystem);
				Engine.SetValue("templateRender", new Func<string, string>(template => this.RenderTemplate(template)));
				Engine.SetValue("action", this);

				Engine.Invoke("OnStart");
			} catch (Exception e) {
				this.TriggerContextException(e);
			}
		}

		protected override void PerformStop() {
			try {
				Engine.SetValue("alert", this.Name);
				Engine.SetValue("collector", this.Collector);
				Engine.SetValue("host", this.Host);
				Engine.SetValue("self", this.Alert);
				Engine.SetValue("server", this.PingServer);
				Engine.SetValue("alertsystem", this.AlertSystem);
				Engine.SetValue("templateRender", new Func<string, string>(template => this.RenderTemplate(template)));
				Engine.SetValue("action", this);

				Engine.Invoke("OnStop");
			} catch (Exception e) {
				this.TriggerContextException(e);
			}
		}
	}
}
