/*
 * Copies same-named property values from any source object onto a new TOutputMessageType by
 * reflection; the array form maps each element through the single-object form.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace PribeVio.Ignite.Messages
{
  public abstract class Message<TOutputMessageType> : IMessage
  {
    public static TOutputMessageType[] Create<TInputInterfaceType>(TInputInterfaceType[] messages)
    {
      return messages.Select(x => Create<TInputInterfaceType>(x)).ToArray();
    }

    public static TOutputMessageType Create<T1>(T1 message)
    {
      var outputMessageType = typeof(TOutputMessageType);
      // GetType reads the runtime type, so a null message throws here.
      Type sourceType = message.GetType();
      TOutputMessageType outputMessage = Activator.CreateInstance<TOutputMessageType>();
      PropertyInfo sourcePropertyInfo = null;

      // Target properties marked JsonIgnore are skipped, like those lacking a same-named source
      // property or a setter.
      var properties = outputMessageType.GetProperties().Where(n => n.GetCustomAttribute(typeof(JsonIgnoreAttribute)) == null);

      foreach (PropertyInfo propertyInfo in properties)
      {
        sourcePropertyInfo = sourceType.GetProperty(propertyInfo.Name);
        if (sourcePropertyInfo == null)
          continue;

        if (propertyInfo.CanWrite)
          propertyInfo.SetValue(outputMessage, sourcePropertyInfo.GetValue(message));
      }

      return outputMessage;
    }
  }
}
