/*
 * Exposes a MOIB's members, and a label for its class, as bindable properties through the standard
 * PropertyDescriptor model. MOIBPropertyDescriptor reads and writes one named member through the
 * MOIB's string indexer and asks the MOIB for that member's type. MOIBClassDescriptor shows a
 * fixed, read-only "ClassID" property whose text is built once, when it is constructed. Both act
 * on the MOIB passed to their constructor and ignore the component argument they receive.
 */
using System;
using System.ComponentModel;
using RenbeTor.IO.WACP;

/// <summary>
/// The MOIBPropertyDescriptor class derives from the PropertyDescriptor class.
/// </summary>
/// <remarks>
/// The PropertyDescriptor class is used by WinForms controls to discover properties 
/// exposed by objects to which they are bound.
/// </remarks>
#pragma warning disable CS1591
internal class MOIBPropertyDescriptor : PropertyDescriptor
{
    private MOIB target;
    private string propname;
    
    /// <summary>
    /// The member name becomes the descriptor's name, and no attributes are passed.
    /// </summary>
    internal MOIBPropertyDescriptor(MOIB TargetObject, string TargetProperty) : base(TargetProperty, null)
    {
        this.target = TargetObject;
        this.propname = TargetProperty;
    }
    public override Type PropertyType
    {
        get 
        {
            // The type is asked of the MOIB on each read rather than stored.
            return this.target.GetMemberType(this.propname);
        }
    }
    public override void SetValue(object component, object value)
    {
        // Writes go straight to the stored MOIB, whatever object the caller passes as component.
        target[propname] = value;
    }
    public override object GetValue(object component)
    {
        return target[this.propname];
    }
    public override bool IsReadOnly
    {
        get
        {
            return false;
        }
    }
    public override Type ComponentType
    {
        get
        {
            return null;
        }
    }
    public override bool CanResetValue(object component)
    {
        return false;
    }
    public override void ResetValue(object component)
    {
        return;
    }
    public override bool ShouldSerializeValue(object component)
    {
        return true;
    }
    public override object GetEditor(Type editorBaseType)
    {
        return base.GetEditor(editorBaseType);
    }
}

/// <summary>
/// The MOIBClassDescriptor class derives from the PropertyDescriptor class.
/// </summary>
internal class MOIBClassDescriptor : PropertyDescriptor
{
    private MOIB target;
    private string ClassName;
    
    internal MOIBClassDescriptor(MOIB TargetObject) : base("ClassID", null)
    {
        this.target = TargetObject;
        try
        {
            // If ObjectClassName is "X" and ObjectClassId is 5, the label is "X - 5"; later
            // changes to the MOIB do not update it.
            this.ClassName = this.target.ObjectClassName + " - " + this.target.ObjectClassId.ToString();
        }
        catch
        {
            // If building the name throws, the label falls back to the class id alone.
            this.ClassName = this.target.ObjectClassId.ToString();
        }
    }
    
    public override Type PropertyType
    {
        get 
        {
            return typeof(string);
        }
    }
    /// <summary>
    /// Left empty so writes are ignored, matching IsReadOnly returning true.
    /// </summary>
    public override void SetValue(object component, object value)
    {
    }
    public override object GetValue(object component)
    {
        return this.ClassName;
    }
    public override bool IsReadOnly
    {
        get
        {
            return true;
        }
    }
    public override Type ComponentType
    {
        get
        {
            return null;
        }
    }
    public override bool CanResetValue(object component)
    {
        return false;
    }
    public override void ResetValue(object component)
    {
        return;
    }
    public override bool ShouldSerializeValue(object component)
    {
        return false;
    }
    public override string Category
    {
        get
        {
            // Puts this entry under its own category heading, apart from the member properties.
            return "DMOIB Parameters";
        }
    }
}
#pragma warning restore CS1591
