/*
 * Stand-in for the maker's native engineering export library (ENG_Wrapper_v2.dll), which cannot
 * be had. It exports the functions AP_Tool/src/ViewModels/APNetworkViewModel.cs imports and
 * writes plain export files: EP_Export_SetExchangeValues keeps a copy of the module list and the
 * two callbacks; each export asks the APDD callback for every module's description, takes the
 * variant name and the parameter references ("ParameterId", "ParameterInstance") from it and,
 * when a parameter callback is set (L5X), asks it for each parameter's value (module id = the
 * module's position from 1, as the list comes in APIndex order). cmd_generate_l5x writes an
 * L5X XML file with the twelve export arguments, export_omron an Omron XML file and the
 * connection text "input variable;input size;output variable;output size;connection"
 * (assemblies 100 and 150, sizes summed over the modules) that export_omron_get_result_str
 * returns, export_deltav a DeltaV FHX text file. Exports return 0, 1 when the file cannot be
 * written and 2 without a module list.
 * Build: gcc -shared -fPIC -O2 -o ENG_Wrapper_v2.dll.so eng_wrapper.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#pragma pack(push, 1)
typedef struct /* matches APModuleIdentification in APIDs.cs: packed, strings as null-terminated ANSI text in place */
{
   uint32_t module_code;
   uint8_t module_class;
   uint8_t reserved_1;
   uint16_t advanced_communication_profile;
   uint16_t input_size;
   uint16_t output_size;
   uint32_t startup_parameter_size;
   uint16_t input_channel_count;
   uint16_t output_channel_count;
   uint8_t hardware_version;
   uint8_t firmware_version_major;
   uint8_t firmware_version_minor;
   uint8_t firmware_version_patch;
   uint32_t fieldbus_serial_number;
   char product_key[12];
   uint32_t zallevia_part_number_device;
   char order_text[34];
} module_t;
#pragma pack(pop)
_Static_assert(sizeof(module_t) == 78, "APModuleIdentification is 78 bytes");

typedef union /* arg_t in Golden_Device.cs */
{
   char *s;
   char c;
   int32_t i;
   float f;
} arg_t;

typedef void (*apdd_callback_t)(uint16_t module_code, uint8_t *data, uint16_t *data_length);
typedef int (*parameter_callback_t)(uint16_t module_id, uint16_t parameter_id, uint16_t parameter_instance, uint8_t *data, uint16_t buffer_size, uint16_t *data_length);

static module_t *modules;
static uint32_t module_count;
static apdd_callback_t apdd_callback;
static parameter_callback_t parameter_callback;
static char omron_result[128];

int EP_Export_SetExchangeValues(const module_t *module_list, uint32_t visible_device_count, uint32_t count,
                                apdd_callback_t apddRawDataCallback, parameter_callback_t parameterValueCallback)
{
   (void)visible_device_count;
   free(modules);
   modules = NULL;
   module_count = 0;
   if (count > 0 && (module_list == NULL || (modules = malloc(count * sizeof *modules)) == NULL))
      return 1;
   if (count > 0)
      memcpy(modules, module_list, count * sizeof *modules);
   module_count = count;
   apdd_callback = apddRawDataCallback;
   parameter_callback = parameterValueCallback;
   return 0;
}

/* Text with the XML special characters escaped (or as it is), in one of four rotating buffers,
   as one line of output takes up to three texts. */
static const char *text(const char *s, int xml)
{
   static char buf[4][512];
   static int next;
   char *out = buf[next = (next + 1) % 4], *p = out;
   for (; s != NULL && *s && p < out + sizeof buf[0] - 7; s++)
   {
      const char *e = !xml ? NULL : *s == '&' ? "&amp;" : *s == '<' ? "&lt;" : *s == '>' ? "&gt;" : *s == '"' ? "&quot;" : NULL;
      p = e != NULL ? stpcpy(p, e) : (*p = *s, p + 1);
   }
   *p = 0;
   return out;
}

/* The string value of the first "key" in the APDD text, or "". */
static const char *json_string(const char *json, const char *key, char *out, size_t size)
{
   const char *p = strstr(json, key), *end;
   out[0] = 0;
   if (p != NULL && (p = strchr(p + strlen(key), '"')) != NULL && (end = strchr(p + 1, '"')) != NULL && (size_t)(end - p) <= size)
      snprintf(out, (size_t)(end - p), "%s", p + 1);
   return out;
}

/* The number after the first "key" at or behind p and before limit, or -1. */
static long json_number(const char *p, const char *key, const char *limit)
{
   p = strstr(p, key);
   return p != NULL && (limit == NULL || p < limit) && (p = strchr(p, ':')) != NULL ? strtol(p + 1, NULL, 10) : -1;
}

/* Writes every module with module_format (index, code, input and output size, firmware version,
   variant, order text) and, for each parameter the callback hands back a value for,
   parameter_format (id, instance, value in hex), then module_end. */
static void write_modules(FILE *f, int xml, const char *module_format, const char *parameter_format, const char *module_end)
{
   static char apdd[65536];
   char variant[128], value[2 * 1024 + 1];
   uint8_t data[1024];
   for (uint32_t i = 0; i < module_count; i++)
   {
      const module_t *m = &modules[i];
      uint16_t length = 0;
      if (apdd_callback != NULL)
         apdd_callback((uint16_t)m->module_code, (uint8_t *)apdd, &length);
      apdd[length < sizeof apdd ? length : sizeof apdd - 1] = 0;
      fprintf(f, module_format, i + 1, m->module_code, m->input_size, m->output_size, m->firmware_version_major, m->firmware_version_minor,
              m->firmware_version_patch, text(json_string(apdd, "\"Name\"", variant, sizeof variant), xml), text(m->order_text, xml));
      for (const char *p = strstr(apdd, "\"ParameterId\""); parameter_callback != NULL && p != NULL; p = strstr(p + 1, "\"ParameterId\""))
      {
         long id = json_number(p, "\"ParameterId\"", NULL), instance = json_number(p, "\"ParameterInstance\"", strstr(p + 1, "\"ParameterId\""));
         uint16_t len = 0;
         if (id >= 0 && parameter_callback((uint16_t)(i + 1), (uint16_t)id, (uint16_t)(instance < 0 ? 0 : instance), data, sizeof data, &len) == 0)
         {
            for (uint16_t k = 0; k < len && k < sizeof data; k++)
               sprintf(value + 2 * k, "%02X", data[k]);
            value[2 * (len < sizeof data ? len : sizeof data)] = 0;
            fprintf(f, parameter_format, id, instance < 0 ? 0 : instance, value);
         }
      }
      fputs(module_end, f);
   }
}

/* Opens the export file; returns NULL and sets *result when there is nothing to export or the file cannot be written. */
static FILE *open_export(const char *path, int *result)
{
   FILE *f = modules == NULL ? NULL : fopen(path, "w");
   *result = modules == NULL ? 2 : f == NULL ? 1 : 0;
   return f;
}

int cmd_generate_l5x(const arg_t *args, char *response, const char *filePath)
{
   int result;
   FILE *f = open_export(filePath, &result);
   if (f == NULL)
   {
      snprintf(response, 1024, result == 2 ? "No module list set." : "Cannot write %s", filePath);
      return result;
   }
   fprintf(f, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<RSLogix5000Content SchemaRevision=\"1.0\" TargetName=\"%s\" TargetType=\"Module\">\n", text(args[0].s, 1));
   fprintf(f, "  <Module Name=\"%s\" IPAddress=\"%s\" InputOnlyAssembly=\"%d\" ExclusiveOwnerAssembly=\"%d\" ConfigAssembly=\"%d\" ConfigModules=\"%s\"",
           text(args[0].s, 1), text(args[11].s, 1), args[1].i, args[2].i, args[5].i, text(args[6].s, 1));
   fprintf(f, " StatusAssembly=\"%d\" Webserver=\"%c\" WebserverWriteAccess=\"%c\" SNMP=\"%c\">\n", args[7].i, args[8].c, args[9].c, args[10].c);
   write_modules(f, 1, "    <APModule Index=\"%u\" ModuleCode=\"%u\" InputSize=\"%u\" OutputSize=\"%u\" Firmware=\"%u.%u.%u\" Variant=\"%s\" OrderText=\"%s\">\n",
                 "      <Parameter Id=\"%ld\" Instance=\"%ld\" Value=\"%s\"/>\n", "    </APModule>\n");
   fputs("  </Module>\n</RSLogix5000Content>\n", f);
   return fclose(f) == 0 ? 0 : 1;
}

int export_omron(const char *name, const char *filenname)
{
   unsigned int input_size = 0, output_size = 0;
   int result;
   FILE *f = open_export(filenname, &result);
   omron_result[0] = 0;
   if (f == NULL)
      return result;
   for (uint32_t i = 0; i < module_count; i++)
   {
      input_size += modules[i].input_size;
      output_size += modules[i].output_size;
   }
   snprintf(omron_result, sizeof omron_result, "100;%u;150;%u;Exclusive Owner", input_size, output_size);
   fprintf(f, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<OmronExport Name=\"%s\">\n", text(name, 1));
   fprintf(f, "  <Connection InputVariable=\"100\" InputSize=\"%u\" OutputVariable=\"150\" OutputSize=\"%u\" ConnectionIO=\"Exclusive Owner\"/>\n", input_size, output_size);
   write_modules(f, 1, "  <APModule Index=\"%u\" ModuleCode=\"%u\" InputSize=\"%u\" OutputSize=\"%u\" Firmware=\"%u.%u.%u\" Variant=\"%s\" OrderText=\"%s\">\n",
                 "    <Parameter Id=\"%ld\" Instance=\"%ld\" Value=\"%s\"/>\n", "  </APModule>\n");
   fputs("</OmronExport>\n", f);
   return fclose(f) == 0 ? 0 : 1;
}

const char *export_omron_get_result_str(void)
{
   return omron_result[0] != 0 ? omron_result : NULL;
}

int export_deltav(const char *name, const char *ip, const char *filenname)
{
   int result;
   FILE *f = open_export(filenname, &result);
   if (f == NULL)
      return result;
   fprintf(f, "/* DeltaV export of %s */\nDEVICE NAME=\"%s\" IP_ADDRESS=\"%s\"\n{\n", name, name, ip);
   write_modules(f, 0, "  AP_MODULE INDEX=%u MODULE_CODE=%u INPUT_SIZE=%u OUTPUT_SIZE=%u FIRMWARE=\"%u.%u.%u\" VARIANT=\"%s\" ORDER_TEXT=\"%s\"\n  {\n",
                 "    PARAMETER ID=%ld INSTANCE=%ld VALUE=\"%s\"\n", "  }\n");
   fputs("}\n", f);
   return fclose(f) == 0 ? 0 : 1;
}
