// Stand-in for the string table that the first commit hides behind numbers. The strings stay
// hidden: hm gives back a token made from the id alone, with one format slot so that formatted
// values stay apart.
public static class aa
{
    public static string hm(int id)
    {
        return "#" + id + ":{0}";
    }
}
