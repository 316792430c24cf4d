/* Заглушка ole32.dll (COM Windows): таблица запущенных объектов пуста, как на машине, где Renga не запущена.
   Обе функции возвращают нулевой указатель. */
#include <stddef.h>

void GetRunningObjectTable(int reserved, void **prot)
{
    *prot = NULL;
}

int CreateBindCtx(unsigned int reserved, void **ppbc)
{
    *ppbc = NULL;
    return 0;
}
