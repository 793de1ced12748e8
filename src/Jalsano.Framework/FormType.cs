namespace Jalsano.Framework
{
    /// <summary>
    /// The TDS return forms. ToString() names the folders and files of a form (Form26 -> C26Q...),
    /// so each form has one member; the int value is the FormID stored in the database.
    /// </summary>
    public enum FormType
    {
        Form24 = 24,
        Form26 = 26,
        Form27 = 27,
        Form27E = 28
    }
}
