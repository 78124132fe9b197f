/* Stand-in for the Windows session and token calls (kernel32 WTSGetActiveConsoleSessionId and
 * CloseHandle, wtsapi32 WTSQueryUserToken, advapi32 GetTokenInformation and ConvertSidToStringSid),
 * which are not on this host. The user who runs the program is taken as the user at the console,
 * and the SID of Unix user N is S-1-22-1-N. root stands for an administrator, whose token's default
 * owner is the Administrators group, S-1-5-32-544. Built into stubs/libwinapi.so; see the README. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define TOKEN_USER_CLASS 1
#define TOKEN_OWNER_CLASS 4

struct sid {
    uint8_t revision;
    uint8_t sub_authority_count;
    uint8_t identifier_authority[6];
    uint32_t sub_authority[];
};

/* TOKEN_USER, or TOKEN_OWNER (its first member alone), followed in the same buffer by the SID that
 * it points to. */
struct token_user {
    struct sid *sid;
    uint32_t attributes;
};

uint32_t WTSGetActiveConsoleSessionId(void)
{
    return (uint32_t)getsid(0);
}

int WTSQueryUserToken(uint32_t session, void **token)
{
    uid_t *uid = malloc(sizeof *uid);
    *uid = getuid();
    *token = uid;
    return 1;
}

int CloseHandle(void *handle)
{
    free(handle);
    return 1;
}

int GetTokenInformation(void *token, int information_class, void *information, int length, int *return_length)
{
    struct token_user *user = information;
    int needed = sizeof *user + sizeof(struct sid) + 2 * sizeof(uint32_t);
    uid_t uid = *(uid_t *)token;
    int administrators = information_class == TOKEN_OWNER_CLASS && uid == 0;
    if (information_class != TOKEN_USER_CLASS && information_class != TOKEN_OWNER_CLASS)
        return 0;
    *return_length = needed;
    if (information == NULL || length < needed)
        return 0;
    memset(user, 0, needed);
    user->sid = (struct sid *)(user + 1);
    user->sid->revision = 1;
    user->sid->sub_authority_count = 2;
    user->sid->identifier_authority[5] = administrators ? 5 : 22;
    user->sid->sub_authority[0] = administrators ? 32 : 1;
    user->sid->sub_authority[1] = administrators ? 544 : uid;
    return 1;
}

int ConvertSidToStringSid(struct sid *sid, char **string_sid)
{
    uint64_t authority = 0;
    char *text = malloc(24 + 11 * sid->sub_authority_count);
    int at;
    for (int i = 0; i < 6; i++)
        authority = authority << 8 | sid->identifier_authority[i];
    at = sprintf(text, "S-%u-%llu", sid->revision, (unsigned long long)authority);
    for (int i = 0; i < sid->sub_authority_count; i++)
        at += sprintf(text + at, "-%u", sid->sub_authority[i]);
    *string_sid = text;
    return 1;
}
