// Replacement for ReactiveUI.Fody's weaver (not served): each [Reactive] auto-property's setter becomes
// this.RaiseAndSetIfChanged(ref backingField, value, nameof(Property)).
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning() => new[] { "ReactiveUI" };

    public override void Execute()
    {
        var raiseAndSetIfChanged = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(method => method.Name == "RaiseAndSetIfChanged"));

        foreach (var property in ModuleDefinition.GetTypes().SelectMany(type => type.Properties).ToList())
        {
            // Only [Reactive] is woven; ReactiveUI.Fody also weaves [ObservableAsProperty]
            // properties, which this weaver leaves as they are.
            var attribute = property.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute");
            if (attribute == null)
                continue;

            var type = property.DeclaringType;
            var field = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField")
                        ?? throw new WeavingException($"{type.FullName}.{property.Name}: [Reactive] needs an auto-property.");
            var call = new GenericInstanceMethod(raiseAndSetIfChanged);
            call.GenericArguments.Add(type);
            call.GenericArguments.Add(property.PropertyType);

            var body = property.SetMethod.Body;
            body.Instructions.Clear();
            var il = body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
            body.OptimizeMacros();
            property.CustomAttributes.Remove(attribute);
        }
    }
}
