/// <summary>
/// The accessor of the program's hidden strings. Their text is not part of this tree, so each one
/// stands as a placeholder made from its number.
/// </summary>
internal static class m
{
	public static string ae(int id) => "<" + id + ">";
}
