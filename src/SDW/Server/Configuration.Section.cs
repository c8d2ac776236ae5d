using System;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Xml;
using RabbitMQ.Client;

namespace SDW.Server
{
	public partial class Configuration
	{
		/// <summary>
		/// Each attribute of the configuration section sets the setting of the same name, e.g.
		/// &lt;sdwServer rabbitMQHostName="localhost" threadCount="4" /&gt;; the others keep their
		/// defaults. A RabbitMQ host name also gives the connection factory.
		/// </summary>
		public object Create(object parent, object configContext, XmlNode section)
		{
			foreach (XmlAttribute setting in section.Attributes)
			{
				// Only non-public static fields match, and the attribute name must match the field
				// name exactly. An attribute that matches no field is silently ignored.
				FieldInfo field = typeof(Configuration).GetField(setting.Name, BindingFlags.NonPublic | BindingFlags.Static);
				// Fields that are not IConvertible, such as the factory, can't be set this way. A
				// value that doesn't convert, such as threadCount="four", throws from ChangeType.
				if (field != null && typeof(IConvertible).IsAssignableFrom(field.FieldType))
					field.SetValue(null, Convert.ChangeType(setting.Value, field.FieldType, CultureInfo.InvariantCulture));
			}
			// An empty host name leaves the factory as it was.
			if (rabbitMQHostName.Length > 0)
				factory = new ConnectionFactory() { HostName = rabbitMQHostName, UserName = rabbitMQUsername, Password = rabbitMQPassword };
			return this;
		}
	}
}
