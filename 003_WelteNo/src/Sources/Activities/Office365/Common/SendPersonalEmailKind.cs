/*
 * Two-way choice between regular and personal email sending.
 */
namespace WelteNo
{
    enum SendPersonalEmailKind
    {
        Regular,
        Personal,
    }
}
