/*
 * Builds a user from a data row's UserLoginName column; the string cast throws if that column
 * holds DBNull.
 */
using System.Data;

public class dsUser
{
    public string UserLoginName { get; set; }

    public static dsUser Parse(DataRow row)
    {
        return new dsUser { UserLoginName = (string)row["UserLoginName"] };
    }
}
