// Stand-in for the structural reflection API of a modified .NET runtime, which can't be had here.
// It keeps the members added to and removed from single objects and whole classes in its own
// tables, so all that goes through NativeStructural sees the changes. Code compiled against a class
// (b.Number, figura.getX()) is still bound by the ordinary runtime and does not.
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace System.Reflection {

/// <summary>
/// A field to add at run time; value is what every object sees until it sets its own.
/// </summary>
public class RuntimeStructuralFieldInfo {
    internal readonly string name;
    internal readonly Type type;
    internal readonly object value;

    public RuntimeStructuralFieldInfo(string name, Type type, object value) {
        this.name = name;
        this.type = type;
        this.value = value;
    }
    public override string ToString() {
        return type.Name + " " + name;
    }
}

public static class NativeStructural {
    const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static
        | BindingFlags.Public | BindingFlags.NonPublic;
    const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// One added field; a field added again after a removal is a new slot, so it starts from its own
    /// initial value.
    /// </summary>
    class Slot {
        internal readonly RuntimeStructuralFieldInfo info;
        internal Slot(RuntimeStructuralFieldInfo info) { this.info = info; }
    }

    /// <summary>
    /// What was added to and removed from one object or one class. Fields are named by name,
    /// methods by MethodInfo.ToString(). An added member wins over a removal at the same level.
    /// </summary>
    class Changes {
        internal readonly Dictionary<string, Slot> fields = new Dictionary<string, Slot>();
        internal readonly HashSet<string> removedFields = new HashSet<string>();
        internal readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal readonly HashSet<string> removedMethods = new HashSet<string>();
        // An object's own values of the added fields, and the base class given with setSuper.
        internal readonly Dictionary<Slot, object> values = new Dictionary<Slot, object>();
        internal Type super;
    }

    static readonly ConditionalWeakTable<object, Changes> objects = new ConditionalWeakTable<object, Changes>();
    static readonly Dictionary<Type, Changes> classes = new Dictionary<Type, Changes>();
    static readonly Dictionary<short, OpCode> opCodes = new Dictionary<short, OpCode>();

    static NativeStructural() {
        foreach (FieldInfo f in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)) {
            OpCode op = (OpCode)f.GetValue(null);
            opCodes[op.Value] = op;
        }
    }

    /// <summary>
    /// The changes of the object, or of the class when obj is null.
    /// </summary>
    static Changes Level(object obj, Type type) {
        if (obj != null)
            return objects.GetValue(obj, o => new Changes());
        if (!classes.TryGetValue(type, out Changes changes))
            classes[type] = changes = new Changes();
        return changes;
    }

    /// <summary>
    /// Where a member is looked up, nearest first: the object's own changes (with no class), then
    /// its class and each base class in turn, through the base given with setSuper if any.
    /// </summary>
    static IEnumerable<(Changes changes, Type type)> Levels(object obj, Type type) {
        Type super = null;
        if (obj != null) {
            Changes own = Level(obj, null);
            yield return (own, null);
            type = obj.GetType();
            super = own.super;
        }
        for (; type != null; type = super ?? type.BaseType, super = null)
            yield return (Level(null, type), type);
    }

    /// <summary>
    /// The Slot of an added field or the FieldInfo of a declared one that name resolves to, or null.
    /// </summary>
    static object FindField(object obj, Type type, string name) {
        foreach ((Changes changes, Type t) in Levels(obj, type)) {
            if (changes.fields.TryGetValue(name, out Slot slot))
                return slot;
            if (changes.removedFields.Contains(name))
                return null;
            FieldInfo field = t?.GetField(name, Declared);
            if (field != null)
                return field;
        }
        return null;
    }

    /// <summary>
    /// The method that signature resolves to, or null; with addedOnly, null too when it resolves to
    /// a declared method.
    /// </summary>
    static MethodInfo FindMethod(object obj, Type type, string signature, bool addedOnly) {
        foreach ((Changes changes, Type t) in Levels(obj, type)) {
            if (changes.methods.TryGetValue(signature, out MethodInfo added))
                return added;
            if (changes.removedMethods.Contains(signature))
                return null;
            if (t == null)
                continue;
            foreach (MethodInfo method in t.GetMethods(Declared))
                if (method.ToString() == signature)
                    return addedOnly ? null : method;
        }
        return null;
    }

    static object ResolveField(object obj, string name) {
        return FindField(obj, null, name) ?? throw new MissingFieldException(obj.GetType().Name, name);
    }

    static void AddField(object obj, Type type, RuntimeStructuralFieldInfo field) {
        if (FindField(obj, type, field.name) != null)
            throw new FieldAccessException("The field " + field.name + " already exists.");
        Level(obj, type).fields[field.name] = new Slot(field);
    }

    static void RemoveField(object obj, Type type, string name) {
        if (FindField(obj, type, name) == null)
            throw new MissingFieldException((type ?? obj.GetType()).Name, name);
        Changes changes = Level(obj, type);
        changes.fields.Remove(name);
        changes.removedFields.Add(name);
    }

    static void RemoveMethod(object obj, Type type, string signature) {
        if (FindMethod(obj, type, signature, false) == null)
            throw new MissingMethodException((type ?? obj.GetType()).Name, signature);
        Changes changes = Level(obj, type);
        changes.methods.Remove(signature);
        changes.removedMethods.Add(signature);
    }

    public static void addField(object obj, RuntimeStructuralFieldInfo field) { AddField(obj, null, field); }
    public static void addField(Type type, RuntimeStructuralFieldInfo field) { AddField(null, type, field); }
    public static void removeField(object obj, string name) { RemoveField(obj, null, name); }
    public static void removeField(Type type, string name) { RemoveField(null, type, name); }
    public static void addMethod(object obj, MethodInfo method) { Level(obj, null).methods[method.ToString()] = method; }
    public static void addMethod(Type type, MethodInfo method) { Level(null, type).methods[method.ToString()] = method; }
    public static void removeMethod(object obj, string signature) { RemoveMethod(obj, null, signature); }
    public static void removeMethod(Type type, string signature) { RemoveMethod(null, type, signature); }

    public static void setSuper(object obj, Type type) {
        Level(obj, null).super = type;
    }

    /// <summary>
    /// The RuntimeStructuralFieldInfo of an added field, or the FieldInfo of a declared one.
    /// </summary>
    public static object getField(object obj, string name) {
        object field = ResolveField(obj, name);
        return field is Slot slot ? slot.info : field;
    }

    public static object getValue(object obj, string name) {
        object field = ResolveField(obj, name);
        if (field is FieldInfo declared)
            return declared.GetValue(obj);
        Slot added = (Slot)field;
        return Level(obj, null).values.TryGetValue(added, out object value) ? value : added.info.value;
    }

    public static void setValue(object obj, string name, object value) {
        object field = ResolveField(obj, name);
        if (field is FieldInfo declared)
            declared.SetValue(obj, value);
        else
            Level(obj, null).values[(Slot)field] = value;
    }

    public static MethodInfo getMethod(object obj, string signature) {
        return FindMethod(obj, null, signature, true)
            ?? throw new MissingMethodException(obj.GetType().Name, signature);
    }

    /// <summary>
    /// Runs what the method's signature resolves to on obj. A method of a class that obj is not an
    /// instance of runs as a copy bound to obj's class.
    /// </summary>
    public static object invoke(object obj, MethodInfo method, ParameterInfo[] parameters, object[] args) {
        MethodInfo found = FindMethod(obj, null, method.ToString(), false)
            ?? throw new MissingMethodException(obj.GetType().Name, method.ToString());
        if (found.DeclaringType.IsInstanceOfType(obj))
            return found.Invoke(obj, args);
        object[] all = new object[parameters.Length + 1];
        all[0] = obj;
        args?.CopyTo(all, 1);
        return Copy(found, parameters, obj.GetType()).Invoke(null, all);
    }

    /// <summary>
    /// Re-emits the method's IL into a DynamicMethod owned by target, with this as its first
    /// parameter, each instance field and method of the method's class bound to target's member of
    /// the same name (and parameter types). Statics, constructors and other classes' members stay.
    /// </summary>
    static DynamicMethod Copy(MethodInfo method, ParameterInfo[] parameters, Type target) {
        Type[] types = new Type[parameters.Length + 1];
        types[0] = target;
        for (int p = 0; p < parameters.Length; p++)
            types[p + 1] = parameters[p].ParameterType;
        DynamicMethod copy = new DynamicMethod(method.Name, method.ReturnType, types, target, true);
        ILGenerator il = copy.GetILGenerator();
        MethodBody body = method.GetMethodBody();
        foreach (LocalVariableInfo local in body.LocalVariables)
            il.DeclareLocal(local.LocalType, local.IsPinned);

        byte[] code = body.GetILAsByteArray();
        // Every instruction's offset gets a label, so that branches, forward ones too, find theirs.
        Dictionary<int, Label> labels = new Dictionary<int, Label>();
        Label LabelAt(int offset) {
            if (!labels.TryGetValue(offset, out Label label))
                labels[offset] = label = il.DefineLabel();
            return label;
        }
        for (int i = 0; i < code.Length; ) {
            il.MarkLabel(LabelAt(i));
            OpCode op = opCodes[code[i] == 0xFE ? (short)(0xFE00 | code[i + 1]) : code[i]];
            i += op.Size;
            // Branch offsets count from the end of the instruction.
            switch (op.OperandType) {
                case OperandType.InlineNone:
                    il.Emit(op);
                    break;
                case OperandType.ShortInlineBrTarget:
                    i += 1;
                    il.Emit(op, LabelAt(i + (sbyte)code[i - 1]));
                    break;
                case OperandType.InlineBrTarget:
                    i += 4;
                    il.Emit(op, LabelAt(i + BitConverter.ToInt32(code, i - 4)));
                    break;
                case OperandType.InlineSwitch:
                    int count = BitConverter.ToInt32(code, i);
                    int next = i + 4 + 4 * count;
                    Label[] targets = new Label[count];
                    for (int n = 0; n < count; n++)
                        targets[n] = LabelAt(next + BitConverter.ToInt32(code, i + 4 + 4 * n));
                    il.Emit(op, targets);
                    i = next;
                    break;
                case OperandType.ShortInlineI:
                case OperandType.ShortInlineVar:
                    il.Emit(op, code[i]);
                    i += 1;
                    break;
                case OperandType.InlineVar:
                    il.Emit(op, BitConverter.ToInt16(code, i));
                    i += 2;
                    break;
                case OperandType.InlineI:
                    il.Emit(op, BitConverter.ToInt32(code, i));
                    i += 4;
                    break;
                case OperandType.ShortInlineR:
                    il.Emit(op, BitConverter.ToSingle(code, i));
                    i += 4;
                    break;
                case OperandType.InlineI8:
                    il.Emit(op, BitConverter.ToInt64(code, i));
                    i += 8;
                    break;
                case OperandType.InlineR:
                    il.Emit(op, BitConverter.ToDouble(code, i));
                    i += 8;
                    break;
                case OperandType.InlineString:
                    il.Emit(op, method.Module.ResolveString(BitConverter.ToInt32(code, i)));
                    i += 4;
                    break;
                default:
                    // The tokens of types, fields and methods.
                    MemberInfo member = Bind(method.Module.ResolveMember(BitConverter.ToInt32(code, i)), method.DeclaringType, target);
                    i += 4;
                    if (member is Type type)
                        il.Emit(op, type);
                    else if (member is FieldInfo field)
                        il.Emit(op, field);
                    else if (member is ConstructorInfo constructor)
                        il.Emit(op, constructor);
                    else
                        il.Emit(op, (MethodInfo)member);
                    break;
            }
        }
        return copy;
    }

    static MemberInfo Bind(MemberInfo member, Type source, Type target) {
        if (member.DeclaringType != source)
            return member;
        if (member is FieldInfo field && !field.IsStatic)
            return target.GetField(field.Name, Instance);
        if (member is MethodInfo method && !method.IsStatic)
            return target.GetMethod(method.Name, Instance, null,
                Array.ConvertAll(method.GetParameters(), p => p.ParameterType), null);
        return member;
    }
}
}
