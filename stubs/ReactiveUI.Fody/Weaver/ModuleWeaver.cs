// Stand-in for ReactiveUI.Fody's weaver (package not served): the setter of each [Reactive] auto-property
// becomes this.RaiseAndSetIfChanged(ref <P>k__BackingField, value, "P"), so WhenAnyValue and bindings see it.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    public override bool ShouldCleanReference => false;

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    /// <summary>
    /// Only [Reactive] setters are rewritten. ReactiveUI.Fody also weaves [ObservableAsProperty]
    /// getters, which here rely on ToPropertyEx writing the backing field.
    /// </summary>
    public override void Execute()
    {
        var raiseAndSetIfChanged = ModuleDefinition.ImportReference(
            FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions").Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));

        foreach (var type in ModuleDefinition.GetTypes())
        {
            foreach (var property in type.Properties.Where(p => p.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute")))
            {
                var field = type.Fields.SingleOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
                if (field == null || property.SetMethod == null)
                {
                    WriteError($"[Reactive] {type.FullName}.{property.Name} must be an auto-property with a setter", property.GetMethod);
                    continue;
                }

                TypeReference self = type.HasGenericParameters ? type.MakeGenericInstanceType(type.GenericParameters.ToArray()) : type;
                var fieldReference = new FieldReference(field.Name, field.FieldType, self);
                var call = new GenericInstanceMethod(raiseAndSetIfChanged);
                call.GenericArguments.Add(self);
                call.GenericArguments.Add(field.FieldType);

                var setter = property.SetMethod;
                setter.Body.Instructions.Clear();
                setter.Body.Variables.Clear();
                setter.Body.ExceptionHandlers.Clear();
                setter.DebugInformation.SequencePoints.Clear();
                var il = setter.Body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, fieldReference);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, call);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);
                WriteDebug($"[Reactive] {type.FullName}.{property.Name}");
            }
        }
    }
}
